using System;

/// <summary>
/// One decision-gate option defined by the server (field names are its keys). LEVEL ("LEVEL_n") is
/// the stage, OBJECT and CATEGORY what it affects, OBJECT_VARIABLE the XModifier property set to
/// VALUE, TIME how many minutes it lasts (0 or less: permanent). Team and Choosen are kept by the game
/// server.
/// </summary>
[Serializable]
public class DesicionGate
{
    public int ID;
    public string LEVEL;
    public string OBJECT;
    public string OBJECT_VARIABLE;
    public string CATEGORY;
    public object VALUE;
    public float TIME;
    public int Team;
    public bool Choosen;
}
