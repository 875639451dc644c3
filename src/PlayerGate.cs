/// <summary>
/// A decision gate a team has chosen: the XModifier property named Variable set for the Object
/// in Category. Guid identifies this activation so a timed gate can be removed later.
/// </summary>
[System.Serializable]
public class PlayerGate
{
    public string Guid;
    public int Id;
    public int Team;
    public string Level;
    public string Category;
    public string Object;
    public string Variable;
    public XModifier Modifier;
}
