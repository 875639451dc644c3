/*
 * Serializable Mirror network message giving one player's team, role, connection id, runes and
 * online status. Runes is a list, so it is null in a default instance.
 */
using Mirror;
using System;
using System.Collections.Generic;

[Serializable]
public struct PlayerTeamData : NetworkMessage {
    public string SteamId;
    public string NickName;
    public int Team;
    public PlayerType Role;
    public int ConnectionId;
    public List<int> Runes;

    public bool PlayerIsOnline;
}
