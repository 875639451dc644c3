using System;

/// <summary>
/// A player card shown to clients, in a castle's opponent list and on the loading screen: name,
/// role, team, win count and runes.
/// </summary>
[Serializable]
public class CastlePlayer
{
    public string NickName;
    public string PlayerId;
    public PlayerType Type;
    public int Team;
    public int WinCount;
    public RuneData Rune1;
    public RuneData Rune2;
}
