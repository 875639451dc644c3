/*
 * Mirror network message carrying a lobby player's identifiers, team and nickname.
 */
using Mirror;

public struct LobbyPlayerData: NetworkMessage {
    public string SteamId;
    public string TeamId;
    public string NickName;
    public string SessionId;
}
