/// <summary>
/// Team numbers by role in a match against the CPU: the human player is team 0, the CPU team 1.
/// </summary>
public static class Teams
{
    public const int PLAYER = 0;
}
