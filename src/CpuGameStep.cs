/// <summary>
/// One row of a CPU script: at SECOND the CPU spawns a unit of TYPE ("INFANTRY", "ARCHER", "CAVALRY",
/// "SIEGE_WEAPON") and dresses it with items of the given levels, -1 meaning none; a siege weapon is
/// built at LEVEL. Field names are the server's keys.
/// </summary>
public class CpuGameStep
{
    public int SECOND;
    public string TYPE;
    public int SWORD = -1;
    public int ARMOR = -1;
    public int SHIELD = -1;
    public int ARBALET = -1;
    public int VEHICLE = -1;
    public int LEVEL;
}
