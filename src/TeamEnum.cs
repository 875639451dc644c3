/// <summary>
/// Team numbers by name: the second team is team 1.
/// </summary>
public static class TeamEnum
{
    public const int Team2 = 1;
}
