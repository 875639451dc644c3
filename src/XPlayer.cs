/*
 * Network message carrying a player's identifiers, name, role and team number.
 */
using Mirror;

public class XPlayer : NetworkMessage
{

    public string Guid;
    public string SessionId;
    public string PlayerName;
    public PlayerType PlayerRole;
    public int Team;

}
