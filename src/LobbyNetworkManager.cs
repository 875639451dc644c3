/*
 * One Mirror `NetworkManager` runs either as the lobby server or as a client, chosen by
 * `IsClient`. As a server it reads `lobby.json`, starts listening, registers the `LobbyPlayerData`
 * handler and asks the web API for runes. As a client it connects to the lobby address held by
 * `CPlayerHelper` and sends the local player's identity on connect. When a game is created, the
 * client stores the game server address, opens the game screen and leaves the lobby.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

[RequireComponent(typeof(TelepathyTransport))]
public class LobbyNetworkManager : NetworkManager
{
    [SerializeField] private ConnectState _state;
    public ConnectState State;
    public bool IsClient;

    public static LobbyNetworkManager Instance;

    public bool ForInvite;

    [SerializeField] public List<LobbyRoom> TestLobbyRooms;

    [SerializeField] public List<GameRoom> TestGameRooms;

    public override void Awake()
    {
        // `Instance` is set before `base.Awake`. Turning off `autoStartServerBuild` leaves
        // `SetNetworkDetails` as the only place that starts the server. `runInBackground` keeps
        // networking running while the window is unfocused.
        Instance = this;
        autoStartServerBuild = false;
        Application.runInBackground = true;
        base.Awake();

        Application.logMessageReceived += onLogMessageReceived;
    }

    private void onLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        // Each log message and its stack trace are appended to `log.txt`, opening and closing the
        // file once per message.
        var streamWriter = new StreamWriter("log.txt", true);
        streamWriter.WriteLine(logString);
        streamWriter.WriteLine(stackTrace);
        streamWriter.Close();
    }

    private void OnGameCreated(CreateGameResponse response)
    {
        // The game server address is stored before the lobby connection is dropped, so it outlives
        // the disconnect.
        Singleton<CPlayerHelper>.Instance.Game.SERVER_ADDRESS = response.SERVER_ADDRESS;
        Singleton<CPlayerHelper>.Instance.Game.SERVER_PORT = response.SERVER_PORT;

        DestroyManager.DestroyScripts();
        ScreenManager.Instance.Open(Screens.GAME);
        NetworkClient.Disconnect();
    }

    public override void Start()
    {
        base.Start();

        EventManager.SubscribeLocal<CreateGameResponse>(LocalActionTypes.GameCreated, OnGameCreated);


        SetNetworkDetails();
    }

    private void SetNetworkDetails()
    {
        if (!IsClient)
        {
            // `lobby.json` must hold the keys `Server`, `SendRate` and `Port`. A missing key
            // throws `KeyNotFoundException`, and a number outside 0 to 65535 makes
            // `Convert.ToUInt16` throw.
            var o = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText("lobby.json"));

            networkAddress = o["Server"].ToString();
            sendRate = System.Convert.ToUInt16(o["SendRate"]);
            this.GetComponent<TelepathyTransport>().port = System.Convert.ToUInt16(o["Port"]);
        }

        else
        {
            networkAddress = Singleton<CPlayerHelper>.Instance.Lobby.SERVER_ADDRESS;
            this.GetComponent<TelepathyTransport>().port =
                Singleton<CPlayerHelper>.Instance.Lobby.SERVER_PORT.ToPort();
        }


        if (!IsClient)
        {
            this.StartServer();
        }
        else
        {
            this.StartClient();
        }
    }


    public override void Update()
    {
        base.Update();
    }

    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();
        State = ConnectState.STOPPED;

        // With `ForInvite` set, a DOTween delayed call reconnects the client 2 seconds after every
        // disconnect.
        if (ForInvite)
        {
            DOVirtual.DelayedCall(2, () => { StartClient(); });
        }
    }

    public override void OnClientConnect()
    {
        base.OnClientConnect();

        // These fields arrive on the server as the `data` argument of `SetPlayerData`.
        NetworkClient.Send(new LobbyPlayerData
        {
            TeamId = Singleton<CPlayerHelper>.Instance.Player.TeamId,
            SteamId = Singleton<CPlayerHelper>.Instance.Player.SteamId.ToString(),
            NickName = Singleton<CPlayerHelper>.Instance.Player.NickName,
            SessionId = Singleton<CPlayerHelper>.Instance.Player.SessionId
        });
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The handler is registered with `requireAuthentication` true, so Mirror passes it
        // messages only from authenticated connections.
        NetworkServer.RegisterHandler<LobbyPlayerData>(SetPlayerData, true);
        State = ConnectState.LOBBY;
        var data = new Dictionary<string, object>();

        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.LoadRune, data, true));
    }


    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        base.OnServerConnect(conn);
    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnServerAddPlayer(conn);
    }

    /// <summary>
    /// The order matters: the player object must exist before the lookup by `SteamId` can find it.
    /// The connected event, and through it `AddPlayer`, fires before the rune list is sent to that
    /// connection.
    /// </summary>
    public void SetPlayerData(NetworkConnectionToClient cnn, LobbyPlayerData data)
    {
        Singleton<LobbyHelper>.Instance.SetPlayerData(cnn, data);

        var lobbyPlayer = UnityEngine.Object.FindObjectsOfType<LobbyPlayer>()
            .FirstOrDefault(x => x.SteamId == data.SteamId);

        EventManager.FireLocal<LobbyPlayer>(LocalActionTypes.LobbyClientConnected, lobbyPlayer);

        lobbyPlayer.ActivateRuneList(cnn, Singleton<RuneHelper>.Instance.Runes);
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        base.OnServerDisconnect(conn);
    }
}
