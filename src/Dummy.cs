/*
 * Gives each instance a fresh random GUID string as its UnitID in Awake.
 */
using Mirror;
public class Dummy : NetworkBehaviour
{
    public string UnitID;
    void Awake()
    {
        SetDefaults();
    }
    void SetDefaults()
    {
        UnitID = System.Guid.NewGuid().ToString();
    }
}
