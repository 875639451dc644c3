/*
 * Runs a Mirror network manager as either the game server or a client, chosen by IsClient. A
 * server takes its game id from a "-game:" command-line argument or the debug fields, asks the web
 * API for the game details through the proxy, and OnGetGameDetails stores the reply in shared
 * singletons before SetNetworkDetails starts listening. OnStartServer then registers the
 * PlayerTeamData handler and, one second later, builds the castles and starts the cooldown. A
 * client connects at once, sends its SteamId and role on connect, and retries on disconnect
 * through InvokeRepeating, which is driven by the local events that the State setter fires.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

[RequireComponent(typeof(TelepathyTransport))]
public class GameNetworkManager : NetworkManager
{
    /// <summary>
    /// Used only on a client in SetNetworkDetails, where it takes the address and port from
    /// SettingsHelper instead of from CPlayerHelper's game record; unlike DebugMode it has no
    /// effect on the server path.
    /// </summary>
    public bool IsDebug;

    [SerializeField] private ConnectState _state;
    public ConnectState State
    {
        get { return _state; }
        // An event fires only when the value actually changes and is not None, but the value is
        // stored either way. Setting Client twice fires ClientConnected once, and setting None
        // fires nothing. ClientDisconnected and ClientConnected drive the retry timer subscribed
        // in Start.
        set
        {
            if (_state != value && value != ConnectState.None)
            {
                switch (value)
                {
                    case ConnectState.Client:
                        EventManager.FireLocal<object>(LocalActionTypes.ClientConnected, new object());
                        break;                    
                    case ConnectState.Disconnected:
                        EventManager.FireLocal<object>(LocalActionTypes.ClientDisconnected, new object());
                        break;
                    case ConnectState.Connecting:
                        EventManager.FireLocal<object>(LocalActionTypes.ClientConnecting, new object());
                        break;                    
                    case ConnectState.Server:
                        EventManager.FireLocal<object>(LocalActionTypes.ListenStarted, new object());
                        break;
                }
            }
            _state = value;
        }
    }

    /// <summary>
    /// Counts RetryConnection calls; it is compared against SettingsHelper.ReconnectCount.
    /// </summary>
    private int _currenctConnectionTry = 0;
    /// <summary>
    /// Starts as a record holding only GAME_ID, built from the arguments or the debug id, and is
    /// replaced by the full reply in OnGetGameDetails. GameServerManager reads GAME_TYPE,
    /// DIFFICULTY and GAME_GUID from it.
    /// </summary>
    [SerializeField] public GameDetailsResponse CurrentGame;

    [Header("DEBUG")]
    public static GameNetworkManager Instance;
    public bool DebugMode;
    public int DebugGameId;
    public string DebugServerIp;
    public ushort DebugPort;

    public InputHelper InputHelperControl;

    void OnGameServerReady(object o)
    {
       
    }

    public bool IsClient;

    /// <summary>
    /// Appends every Unity log message and its stack trace to log.txt in the working directory,
    /// opening and closing the file for each message.
    /// </summary>
    void onLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        StreamWriter sw = new StreamWriter("log.txt", true);
        sw.WriteLine(logString);
        sw.WriteLine(stackTrace);
        sw.Close();
    }

    /// <summary>
    /// Handles the GetGameDetails reply on the server. SetNetworkDetails must run last because it
    /// reads the ServerIp and Port set just above it and starts the server.
    /// </summary>
    void OnGetGameDetails(GameDetailsResponse response)
    {
        CurrentGame = response;


        Singleton<WebApi>.Instance.ExecUrl = response.API_URL;

        // PLAYERS arrives as a JSON string and is parsed into the typed list here.
        var players = JsonConvert.DeserializeObject<List<PlayerTeamData>>(response.PLAYERS);
        CurrentGame.Players = players;
        foreach (var player in players)
        {
            var data = new ActivePlayerTeamData();
            data.SteamId = player.SteamId;
            data.Team = player.Team;
            data.Role = player.Role;
            data.Runes = player.Runes;
            // CreatePlayer matches incoming SteamIds against these entries, so a client whose
            // SteamId is not in this list is disconnected. PlayerIsOnline is not set at this
            // point.
            Singleton<TeamHelper>.Instance.Players.Add(data);
        }

        Singleton<AchievementHelper>.Instance.Init(players);

        Singleton<SettingsHelper>.Instance.ServerIp = response.SERVER_ADDRESS;
        Singleton<SettingsHelper>.Instance.Port = (ushort)response.SERVER_PORT;

        Singleton<EconomyHelper>.Instance.Init();

        SetNetworkDetails();
    }

    /*************Connection Retry************/
    void OnClientDisconnected(object o)
    {
        // The first RetryConnection call comes one ReconnectTimeout after the disconnect and then
        // repeats at that interval.
        InvokeRepeating("RetryConnection", Singleton<SettingsHelper>.Instance.ReconnectTimeout,
            Singleton<SettingsHelper>.Instance.ReconnectTimeout);
    }

    void OnClientConnected(object o)
    {
        // A successful connection stops any pending retries.
        CancelInvoke("RetryConnection");
    }

    void RetryConnection()
    {
        _currenctConnectionTry++;

        // The comparison is strict: with ReconnectCount 3, calls one and two run StartClient, and
        // the third call cancels the timer. That gives ReconnectCount minus one attempts.
        if (Singleton<SettingsHelper>.Instance.ReconnectCount > _currenctConnectionTry)
        {
            StartClient();

        }
        else
        {
            CancelInvoke("RetryConnection");
        }
    }

    /***********************************/

    public override void Start()
    {
        base.Start();

        // Set right after base.Start, before any handler below can run and read Instance.
        Instance = this;
        Application.logMessageReceived += onLogMessageReceived;

        InputHelperControl = Singleton<InputHelper>.Instance;

        autoStartServerBuild = false;

        EventManager.SubscribeLocal<object>(LocalActionTypes.ClientDisconnected, OnClientDisconnected);
        EventManager.SubscribeLocal<object>(LocalActionTypes.ClientConnected, OnClientConnected);

        // Fired when the web API answers the request sent from the proxy callback below or from
        // ParseArgs.
        EventManager.Subscribe<GameDetailsResponse>(ActionTypes.GetGameDetails, OnGetGameDetails);

        EventManager.Subscribe<object>(ActionTypes.GameServerReady, OnGameServerReady);


        //destroy all container object
        var destroyContainerObjects = FindObjectsOfType<DestroyContainer>();
        foreach (DestroyContainer destroyObj in destroyContainerObjects)
        {
            Destroy(destroyObj.gameObject);
        }



        // A client connects right away from its known settings. A server waits until the game
        // details arrive, and SetNetworkDetails is then called from OnGetGameDetails.
        if (IsClient)
        {
            SetNetworkDetails();
        }
        else
        {
            //if server
            if (!DebugMode)
            {
                // Without a "-game:" argument no request is sent, so OnGetGameDetails never runs
                // and the server never starts.
                ParseArgs(System.Environment.GetCommandLineArgs());

            }
        }

        // A debug server uses the inspector IP, port and game id, and sends the same
        // GetGameDetails request that ParseArgs sends.
        if (DebugMode && !IsClient)
        {

            Singleton<SettingsHelper>.Instance.ServerIp = DebugServerIp;
            Singleton<SettingsHelper>.Instance.Port = DebugPort;

            var parameters = new Dictionary<string, object>()
            {
                {"GAME_ID",DebugGameId}
            };

            CurrentGame = new GameDetailsResponse();
            CurrentGame.GAME_ID = DebugGameId;

            Singleton<WebApi>.Instance.ConnectToProxy(() =>
            {
                // The request is sent only once the proxy connection callback runs.
                Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GetGameDetails, parameters, true));
            });
        }


        if (IsClient)
        {
            var  canvas = GameObject.Find("Canvas");


            Singleton<UIManager>.Instance.ShowGameLoadingPanel();

            // Input stays off while the loading panel is shown; this class does not turn it back
            // on.
            InputHelperControl.enabled = false;
        }
    }

    public void OnServerStop()
    {
    }

    /// <summary>
    /// Server-side cleanup for a leaving client. The steps are: stop the load check, reset the
    /// team's ballista flag, mark the player offline, end the game if the team has no one left,
    /// release the commander's ballista, drop the held object, return a hammer to its container,
    /// notify the castle, and strip authority from pickables. base.OnServerDisconnect then destroys
    /// the remaining owned objects.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {

        List<NetworkIdentity> ownedObjects = new List<NetworkIdentity>();


        //get all owned network identities
        var player = conn.identity?.GetComponent<Player>();
        if (player == null) // it left before its player was spawned
        {
            base.OnServerDisconnect(conn);
            return;
        }
        player.StopCheckGameLoad();


        var connectedPlayer = Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.SteamId == player.SteamId);

        // Team 0 maps to Ballista1Created and team 1 to Ballista2Created.
        if (player.Team == 0)
        {
            Singleton<GameServerManager>.Instance.Ballista1Created = false;
        }else if(player.Team == 1)
        {
            Singleton<GameServerManager>.Instance.Ballista2Created = false;

        }
        connectedPlayer.PlayerIsOnline = false;

        // The count is taken after the leaving player is marked offline, so that player is
        // excluded. In a two-player team where one member is already offline, the count is 0 and
        // GameEnded fires with this team, which GameServerManager treats as the losing side.
        var teamPlayerCount = Singleton<TeamHelper>.Instance.Players.Count(x => x.Team == player.Team && x.PlayerIsOnline);

        var team = TeamHelper.GetCastle(player.Team);
        // The IsGameEnded check stops later disconnects from ending the same game again.
        if (teamPlayerCount == 0 && !Singleton<GameServerManager>.Instance.GameData.IsGameEnded)
        {
            EventManager.FireLocal<int>(LocalActionTypes.GameEnded, player.Team);
            if(team != null)
            team.OnCastleDeath(player.Team);
        }
        if(player.Type == PlayerType.Commander)
        {
            var ballistaObject = COHelper.Get(player.Team, XItemTypes.Ballista);
            ballistaObject.NetworkIsWorking = false;
            ballistaObject.NetworkIsBusy = false;
        }

        if(player.HeldObject != null)
        {
            player.HeldObject.NetworkMoving = false;
        }
        if(player?.HeldGood!=null && player?.HeldGood?.Type == XItemTypes.ForgeHammer || 
           player?.HeldGood?.Type == XItemTypes.RepairHammer)
        { 
            var declaration = GameScenario.GetObjectDecleration(player.HeldGood.Type, player.Team);
            // The container type follows the hammer type: ForgeHammer goes to
            // ForgeHammerContainer, anything else to RepairHammerContainer.
            var containerType = (player.HeldGood.Type == XItemTypes.ForgeHammer) ? XItemTypes.ForgeHammerContainer : XItemTypes.RepairHammerContainer;

            var container = FindObjectsOfType<CastleObject>().FirstOrDefault(x => x.Team == player.Team && x.Type == containerType);
            container.TakeGood(player.HeldGood.AssetId, player.PlayerId);
        }
        
        if (team!=null)
        {
            team.ActivateDisconnect(player.PlayerId,player.Type);
        }


        //destroy all player's network identities
        foreach (var obj in conn.owned)
        {
            // Only objects on the Pickable layer are collected; other owned objects are left to
            // base.OnServerDisconnect.
            if (obj.gameObject.layer == (int)Layers.Pickable)
            {
                ownedObjects.Add(obj);
            }
        }

        // Authority is removed in a second pass because RemoveClientAuthority takes the object out
        // of conn.owned, which cannot change while it is being enumerated. Objects without
        // authority are not destroyed by base.OnServerDisconnect, so the pickables stay in the
        // world.
        foreach (var obj in ownedObjects)
        {
            obj.RemoveClientAuthority();
        }


        base.OnServerDisconnect(conn);
    }

    /// <summary>
    /// Only the first argument containing "-game:" is used. An argument of "-game:42" sends "42" as
    /// a string and stores 42; a non-numeric remainder makes Convert.ToInt32 throw.
    /// </summary>
    void ParseArgs(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].Contains("-game:"))
            {
                string gameId = args[i].Replace("-game:", "");

                var parameters = new Dictionary<string, object>()
                {
                    {"GAME_ID",gameId},
                };

                CurrentGame = new GameDetailsResponse();
                CurrentGame.GAME_ID = Convert.ToInt32(gameId);
                //server, send request to get game settings
                Singleton<WebApi>.Instance.ConnectToProxy(() =>
                {
                    Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GetGameDetails, parameters, true));

                });

                break;
            }

        }

    }

    /// <summary>
    /// The server branch copies the SettingsHelper values, sets the transport port, starts the
    /// server, requests runes and returns. The client branch picks its address and port first, then
    /// copies the same settings and connects.
    /// </summary>
    void SetNetworkDetails()
    {
        if (!IsClient)
        {
            networkAddress = Singleton<SettingsHelper>.Instance.ServerIp;

            sendRate = Singleton<SettingsHelper>.Instance.TickRate;
            maxConnections = Singleton<SettingsHelper>.Instance.MaxConnection;
            spawnPrefabs = Singleton<SettingsHelper>.Instance.Objects;
            playerPrefab = Singleton<SettingsHelper>.Instance.Player;
            playerSpawnMethod = Singleton<SettingsHelper>.Instance.SpawnMethod;

            GetComponent<TelepathyTransport>().port = Singleton<SettingsHelper>.Instance.Port;

            // StartServer leads to OnStartServer, which registers the player handler and schedules
            // CreateScene.
            StartServer();

            Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.Runes, new Dictionary<string, object>(), true));
            return;
        }

        if (IsDebug)
        {
            networkAddress = Singleton<SettingsHelper>.Instance.ServerIp;

            GetComponent<TelepathyTransport>().port = Singleton<SettingsHelper>.Instance.Port;
        }
        else
        {
            //client
            networkAddress = Singleton<CPlayerHelper>.Instance.Game.SERVER_ADDRESS;

            GetComponent<TelepathyTransport>().port = (ushort) Singleton<CPlayerHelper>.Instance.Game.SERVER_PORT;
        }

        sendRate = Singleton<SettingsHelper>.Instance.TickRate;
        maxConnections = Singleton<SettingsHelper>.Instance.MaxConnection;
        spawnPrefabs = Singleton<SettingsHelper>.Instance.Objects;
        playerPrefab = Singleton<SettingsHelper>.Instance.Player;
        playerSpawnMethod = Singleton<SettingsHelper>.Instance.SpawnMethod;
        StartClient();


    }

    public override void OnClientConnect()
    {
        base.OnClientConnect();

        State = ConnectState.Client;
        // The server's PlayerTeamData handler, registered in OnStartServer, receives this message
        // and routes it to CreatePlayer.
        NetworkClient.Send(new PlayerTeamData()
        {
            SteamId = Singleton<CPlayerHelper>.Instance.Player.SteamId.ToString(),
            Role = Singleton<CPlayerHelper>.Instance.Player.Type
        });
    }

    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();
        State = ConnectState.Disconnected;
    }

    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        base.OnServerConnect(conn);
    }

    public void SetPlayerData(NetworkConnectionToClient cnn, PlayerTeamData data)
    {
        CreatePlayer(cnn, data);
    }

    /// <summary>
    /// A connection is rejected when its SteamId is not among the players from the game details, or
    /// when that player is already online. A second client using an online player's SteamId is
    /// therefore disconnected.
    /// </summary>
    public void CreatePlayer(NetworkConnectionToClient conn, PlayerTeamData data)
    {
        var teamData = Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.SteamId == data.SteamId);
        if (teamData == null || teamData.PlayerIsOnline) // not in this match, or its player is here already
        {
            conn.Disconnect();
            return;
        }

        var player = Instantiate(Resources.Load<GameObject>("Shared/Server/Player"));

        teamData.ConnectionId = conn.connectionId;

        // Each player gets the team id "team0" or "team1"; a commander is also force-shown through
        // forceShown.
        player.GetComponent<NetworkTeam>().teamId = "team" + teamData.Team;
        if (data.Role == PlayerType.Commander)
        {
            player.GetComponent<NetworkTeam>().forceShown = true;
        }

        NetworkServer.AddPlayerForConnection(conn, player);

        player.GetComponent<Player>().SteamId = data.SteamId;
        // Marking the player online here is what makes CreatePlayer reject a later duplicate
        // connection.
        teamData.PlayerIsOnline = true;

    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnServerAddPlayer(conn);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The handler is registered before any client can connect, so the first PlayerTeamData
        // message is not missed.
        NetworkServer.RegisterHandler<PlayerTeamData>(SetPlayerData);
        State = ConnectState.Server;
        StartCoroutine(nameof(CreateScene));
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        var parameters = new Dictionary<string, object>()
        {
            {"GAME_GUID",Instance.CurrentGame.GAME_GUID},
        };

        // Reports the end of the game, identified by GAME_GUID, whenever the server stops.
        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.EndGame, parameters, true));
    }

    /// <summary>
    /// Waits one second, then builds the castles, tells the web API the game id has started, and
    /// starts the cooldown. StartCoolDown reads castle 0, so the castles must exist before it runs.
    /// </summary>
    IEnumerator<WaitForSeconds> CreateScene()
    {
        yield return new WaitForSeconds(1);

        Singleton<ItemHelper>.Instance.CreateCastles(Singleton<SettingsHelper>.Instance.CastlePositions);

        Singleton<WebApi>.Instance.StartServer(Instance.CurrentGame.GAME_ID);

        Singleton<GameServerManager>.Instance.StartCoolDown();
    }

    public override void Update()
    {
        base.Update();
    }

}
