using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// HTTP client of the backend. ConnectToProxy reads the API addresses from the proxy and keeps the
/// one for ApiType as ExecUrl; Send posts a Request there and hands the Response to MessageParser
/// on the main thread.
/// </summary>
public class WebApi : Singleton<WebApi>
{
    public string ProxyUrl;
    public ApiType ApiType = ApiType.Development;
    public string ExecUrl;

    private static readonly HttpClient _client = new HttpClient();
    private readonly ConcurrentQueue<Action> _mainThread = new ConcurrentQueue<Action>();

    public void ConnectToProxy(Action onConnected)
    {
        _client.GetStringAsync(ProxyUrl).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                _mainThread.Enqueue(() => Debug.LogError("Proxy unreachable: " + task.Exception.GetBaseException().Message));
                return;
            }

            var proxy = JsonConvert.DeserializeObject<ProxyData>(task.Result);
            _mainThread.Enqueue(() =>
            {
                ExecUrl = ApiType == ApiType.Production ? proxy.api.Production
                    : ApiType == ApiType.Beta ? proxy.api.Beta : proxy.api.Development;
                onConnected?.Invoke();
            });
        });
    }

    public void Send(Request request)
    {
        if (request.SessionId == null && CPlayerHelper.Instance != null && CPlayerHelper.Instance.Player != null)
        {
            request.SessionId = CPlayerHelper.Instance.Player.SessionId;
        }

        var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        _client.PostAsync(ExecUrl, content).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                _mainThread.Enqueue(() => Debug.LogError(request.ActionType + " failed: " + task.Exception.GetBaseException().Message));
                return;
            }

            var response = JsonConvert.DeserializeObject<Response>(task.Result.Content.ReadAsStringAsync().Result);
            _mainThread.Enqueue(() => OnResponse(response));
        });
    }

    /// <summary>
    /// MessageParser does not parse the game server's execution and status replies, so they are
    /// fired here for the matchmaking that waits on them.
    /// </summary>
    private void OnResponse(Response response)
    {
        if (!response.HasError && (response.ActionType == ActionTypes.GameServerExecuted ||
                                   response.ActionType == ActionTypes.GameServerStatusCheck))
        {
            EventManager.Fire<ExecuteServerResponse>(response.ActionType, response.Data.ToObject<ExecuteServerResponse>());
            return;
        }

        MessageParser.Parse(response);
    }

    public void ExecuteServer(int gameId)
    {
        Send(Request.Create(ActionTypes.GameServerExecuted, new Dictionary<string, object> { { "GAME_ID", gameId } }, true));
    }

    public void StartServer(int gameId)
    {
        Send(Request.Create(ActionTypes.GameServerReady, new Dictionary<string, object> { { "GAME_ID", gameId } }, true));
    }

    private void Update()
    {
        while (_mainThread.TryDequeue(out var action))
        {
            action();
        }
    }
}
