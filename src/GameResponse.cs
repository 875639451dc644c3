/*
 * ObjectTradeOrder names an item type, team, player and optional asset id. GameResponse is a
 * Mirror message that is built through its static factories.
 */
using Mirror;

public class ObjectTradeOrder
{
    public XItemTypes Type;
    public int Team;
    public string PlayerId;
    public string AssetId;
    public ObjectTradeOrder(XItemTypes type, int team, string playerId, string assetId = null)
    {
        Type = type;
        Team = team;
        PlayerId = playerId;
        AssetId = assetId;
    }
}
public class GameResponse : NetworkMessage
{
    public bool Success;
    public bool IsLog;
    public string Message;
    public string AssetId;
    public RequestType RequestType;
    public static GameResponse Ok(string message) =>
        new GameResponse { Success = true, Message = message };
    public static GameResponse Error(string message) =>
        new GameResponse { Success = false, Message = message };
    public static GameResponse Error(string message, RequestType type) =>
        new GameResponse { Success = false, Message = message, RequestType = type };
    /// <summary>
    /// Log replies also set Success to false, so Success alone does not tell a log from an error;
    /// IsLog does.
    /// </summary>
    public static GameResponse Log(string message) =>
        new GameResponse { Success = false, Message = message, IsLog = true };
}
