using System;

/// <summary>
/// One player's achievement progress as the web API stores it; field names are the server's keys.
/// Counters rise during a match and each CLAIMED flag keeps an unlock from firing twice.
/// </summary>
[Serializable]
public class AchievementData
{
    public string STEAM_ID;
    public int MINION_KILL_COUNT;
    public int DIAMOND_MINION_KILL_COUNT;
    public int MINION_KILL_BALISTA_COUNT;
    public int MINION_PRODUCTION;
    public int WIN_COMPETITIVE_COUNT;
    public bool MINION_500_KILL_CLAIMED;
    public bool MINION_1000_KILL_CLAIMED;
    public bool DIAMOND_MINION_KILL_CLAIMED;
    public bool MINION_KILL_BALISTA_CLAIMED;
    public bool MINION_PRODUCTION_CLAIMED;
    public bool WIN_COMPETITIVE_25_CLAIMED;
    public bool WIN_COMPETITIVE_100_CLAIMED;
}
