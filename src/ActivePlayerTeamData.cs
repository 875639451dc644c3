using System.Collections.Generic;

/// <summary>
/// Server-side roster entry of a match, filled from PlayerTeamData (same fields) but a class, so the
/// entry found in TeamHelper.Players can be changed in place and tested against null.
/// </summary>
public class ActivePlayerTeamData
{
    public string SteamId;
    public int Team;
    public PlayerType Role;
    public List<int> Runes;
    public int ConnectionId;
    public bool PlayerIsOnline;
}
