using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A match the lobby server has asked the backend for, keyed by GameGuid: the one or two lobby teams
/// in it and, once the backend has answered, the game and the server it runs on.
/// </summary>
[Serializable]
public class GameRoom
{
    public string GameGuid;
    public int GameId;
    public string ServerAddress;
    public int Port;
    public int ServerId;
    public List<LobbyRoom> Teams = new List<LobbyRoom>();
    public Coroutine Routine;

    /// <summary>
    /// Waits, then asks the backend for the game server's status. The reply (GameServerStatusCheck)
    /// starts this again while the status is WAITING.
    /// </summary>
    public IEnumerator CheckServerRoutine()
    {
        yield return new WaitForSeconds(2);

        var parameters = new Dictionary<string, object>();
        parameters.Add("GAME_ID", GameId);
        parameters.Add("GAME_GUID", GameGuid);
        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GameServerStatusCheck, parameters, true));
    }

    /// <summary>
    /// What each player of the match is sent to move to the game server.
    /// </summary>
    public CreateGameResponse CreateResponse()
    {
        var response = new CreateGameResponse();
        response.GAME_ID = GameId;
        response.GAME_GUID = GameGuid;
        response.SERVER_ID = ServerId;
        response.SERVER_ADDRESS = ServerAddress;
        response.SERVER_PORT = Port;
        return response;
    }
}
