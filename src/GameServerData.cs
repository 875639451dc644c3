/// <summary>
/// Mutable flags for whether a game has started or ended, plus a cooldown time.
/// </summary>
public class GameServerData
{
    public bool IsGameStarted;
    public bool IsGameEnded;
    public int CoolDownTime;
}
