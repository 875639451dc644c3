using System.Collections.Generic;

/// <summary>
/// The scripted CPU opponent of a PVE match: its type, difficulty and the timed steps it runs.
/// </summary>
public class CPUGame
{
    public CPUGameType Type;
    public int Diffuclty;
    public List<CpuGameStep> Steps;
}
