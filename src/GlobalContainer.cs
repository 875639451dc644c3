/// <summary>
/// Serializable JSON shapes: a list of controls, each a name and key.
/// </summary>
[System.Serializable]
public class DataList
{
    public JSONData[] controls;
}

[System.Serializable]
public class JSONData
{
    public string Name;
    public string Key;
}
