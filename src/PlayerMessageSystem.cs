/*
 * Small message types pairing a player id with a type or a nickname. Only PlayerMessage is a
 * Mirror NetworkMessage; both are built through Create.
 */
using Mirror;

public class PlayerMessage : NetworkMessage
{
    public string PlayerId;
    public PlayerType Type;
    public static PlayerMessage Create(string playerId, PlayerType type) =>
        new PlayerMessage { PlayerId = playerId, Type = type };
}
public class PlayerNickname
{
    public string PlayerId;
    public string NickName;
    public static PlayerNickname Create(string playerId, string nickName) =>
        new PlayerNickname { PlayerId = playerId, NickName = nickName };
}
