/// <summary>
/// A rune definition from the backend; field names are the server's keys. The rune sets the
/// XModifier property named OBJECT_VARIABLE to VALUE for the OBJECT it targets.
/// </summary>
[System.Serializable]
public class RuneData
{
    public int ID;
    public string PLAYER_TYPE;
    public string TYPE;
    public string OBJECT;
    public string OBJECT_VARIABLE;
    public float VALUE;
}
