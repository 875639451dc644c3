using System;
using System.Collections.Generic;
using System.Reflection;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// One match's dedicated game server, started in this process as its deployment starts it: the
    /// process's command line carries <c>-game:&lt;id&gt;</c>, and the server's side of GameScene is
    /// built with the values its inspector would hold (GameNetworkManager with IsClient=false, the
    /// settings, the game scenario and the server helpers).
    /// In one process the player's client loads its own scenes next to this server, so the server's
    /// objects are kept across those loads (DontDestroyOnLoad), as a separate process would keep them.
    /// </summary>
    public static class GameServerSetup
    {
        /// <summary>The balance that GameScenario's inspector held, as a data file under Resources.</summary>
        public const string ScenarioPath = "Data/GameScenario";

        public static void Start(Host host, int gameId)
        {
            // The game server's code keeps one instance of each helper per process (Singleton<T>,
            // GameNetworkManager.Instance): this process holds one match's server at a time.
            var running = UnityEngine.Object.FindObjectOfType<ServerWorld>();
            if (running != null)
            {
                Console.WriteLine("[game server] game " + running.GameId + " still runs here: game " + gameId + " not started");
                return;
            }

            SetCommandLine("-game:" + gameId);

            // Built inactive, so that Awake runs once every inspector value is in place.
            var root = new GameObject("GameServer");
            root.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(root);

            var settings = Settings(Add<SettingsHelper>(root, "SettingsHelper"));

            var scenario = Add<GameScenario>(root, "GameScenario");
            scenario.Game = Scenario();

            var manager = Add<GameNetworkManager>(root, "GameNetworkManager");
            manager.IsClient = false;
            manager.gameObject.AddComponent<TelepathyTransport>();

            var helpers = new GameObject("ServerHelpers");
            helpers.transform.SetParent(root.transform, false);
            helpers.AddComponent<GameServerManager>();
            helpers.AddComponent<TeamHelper>();
            helpers.AddComponent<ItemHelper>();
            var units = helpers.AddComponent<UnitManager>();
            units.UnitRef = Resources.Load<GameObject>("Shared/Server/Unit");
            units.SiegeWeaponRef = Resources.Load<GameObject>("Shared/Server/SiegeWeapon");
            helpers.AddComponent<UnitQueueHelper>();
            helpers.AddComponent<EconomyHelper>();
            helpers.AddComponent<DesicionGatesHelper>().GateLevels = new List<int> { 120, 240, 360, 480, 600 };
            helpers.AddComponent<CPUGameHelper>();
            helpers.AddComponent<SurrenderHelper>();
            helpers.AddComponent<AchievementHelper>();
            helpers.AddComponent<RuneHelper>();
            helpers.AddComponent<NickNameHelper>();
            helpers.AddComponent<PgPermissionHelper>();
            helpers.AddComponent<PGHelper>();
            helpers.AddComponent<AuthorityHelper>();
            helpers.AddComponent<XFactory>();

            TwitchSetup.GameServer(root.transform);

            // The map: the middle points marching units head for, and each team's ballista launcher.
            Point(root, "Middle0", new Vector3(0, 0, -10)).gameObject.AddComponent<MiddleRefContainer>().tag = "MiddleRef";
            Point(root, "Middle1", new Vector3(0, 0, 10)).gameObject.AddComponent<MiddleRefContainer>().tag = "MiddleRef";
            for (var team = 0; team < 2; team++)
            {
                var ballista = Point(root, "BallistaActivator" + team, settings.CastlePositions[team].position);
                var activator = ballista.gameObject.AddComponent<BallistaActivator>();
                ballista.gameObject.AddComponent<BallistaBeizer>();
                activator.Team = team;
                activator.Radius = 4f;
                activator.TargetLayer = settings.TeamLayers[team == 0 ? 1 : 0];
                activator.ArrowRef = Resources.Load<GameObject>("Shared/Server/BallistaArrow");
            }

            root.AddComponent<ServerWorld>().GameId = gameId;
            root.SetActive(true);
            Console.WriteLine("[game server] started for game " + gameId);
        }

        /// <summary>GameScenario's XGameScenario as its inspector held it.</summary>
        public static XGameScenario Scenario()
        {
            return JsonConvert.DeserializeObject<XGameScenario>(Resources.Load<TextAsset>(ScenarioPath).text);
        }

        /// <summary>SettingsHelper's inspector values in GameScene.</summary>
        public static SettingsHelper Settings(SettingsHelper settings)
        {
            settings.TickRate = 30;
            settings.MaxConnection = 8;
            settings.ReconnectTimeout = 3f;
            settings.ReconnectCount = 5;
            settings.TeamCount = 2;
            settings.TeamPlayerCount = 4;
            settings.RackCapacity = 4;
            settings.CastleHealth = 1000;
            settings.ObjectPickUpDistance = 2f;
            settings.CellSize = 1;
            settings.GridDimensions = 20f;
            settings.StunTime = 2f;
            settings.BallistaRange = 59f;
            settings.TeamLayers = new List<LayerMask> { 1 << 10, 1 << 11 };
            settings.CommanderLayers = new List<LayerMask> { 1 << 12, 1 << 13 };
            settings.PlayerRoleLayers = new List<LayerMask> { 1 << 12, 1 << 13, 1 << 14 };
            settings.CastleEntranceLayers = new List<LayerMask> { 1 << 15, 1 << 16 };
            settings.FloorMask = 1 << 9;
            settings.InteractableLayer = 1 << (int)Layers.Pickable;
            settings.NpcDeadLayer = 1 << 17;
            settings.SiegeWeaponTags = new List<string> { "SiegeWeapon" };
            settings.Objects = new List<GameObject>();
            settings.CastlePositions = new List<Transform>
            {
                Point(settings.gameObject, "CastlePosition0", new Vector3(-40, 0, 0)),
                Point(settings.gameObject, "CastlePosition1", new Vector3(40, 0, 0))
            };
            return settings;
        }

        /// <summary>
        /// The command line the deployment gives a game server. The process's arguments are set the
        /// way the runtime host sets them at launch, so GameNetworkManager.ParseArgs reads them as
        /// its own process's.
        /// </summary>
        private static void SetCommandLine(string argument)
        {
            var args = new List<string>(Environment.GetCommandLineArgs());
            args.RemoveAll(x => x.StartsWith("-game:"));
            args.Add(argument);
            typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, args.ToArray());
        }

        private static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            return go.AddComponent<T>();
        }

        private static Transform Point(GameObject root, string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            go.transform.position = position;
            return go.transform;
        }
    }

    /// <summary>
    /// The game server's world in this process (its spawned objects are kept by ServerObjects). The server's
    /// GameNetworkManager stays the process's GameNetworkManager.Instance, as the one manager of
    /// Mirror's host mode (the client's manager, started later in the client's GameScene, would
    /// otherwise take the static), and the client's reconnect retries are left to the client's manager.
    /// Quitting after the match ends closes this server only.
    /// </summary>
    public class ServerWorld : MonoBehaviour
    {
        public int GameId;
        private GameNetworkManager _manager;
        private bool _quitBefore;

        private void Awake()
        {
            _manager = GetComponentInChildren<GameNetworkManager>();
        }

        private void Update()
        {
            _quitBefore = Engine.QuitRequested;
        }

        private void LateUpdate()
        {
            // The server's Application.Quit (8 s after its match ended) ends its own process: here
            // that is this server, stopped as Mirror stops a server when its application quits.
            var server = Singleton<GameServerManager>.Instance;
            if (Engine.QuitRequested && !_quitBefore && server != null && server.GameData.IsGameEnded)
            {
                Engine.QuitRequested = false;
                Console.WriteLine("[game server] quit");
                _manager.StopServer();
                Destroy(gameObject);
                return;
            }

            if (GameNetworkManager.Instance != _manager && _manager != null)
            {
                GameNetworkManager.Instance = _manager;
            }

            // The client's connection events are local events of this process and reach the
            // server's manager too, which a dedicated server never hears: its client retry is
            // left to the client's manager.
            _manager.CancelInvoke("RetryConnection");
        }
    }

    /// <summary>
    /// The objects that this process's servers (the lobby's, a match's) spawn are made while the
    /// client's scene is the active one; in processes of their own no scene load of the client would
    /// reach them, so each frame they are kept from the client's scene loads.
    /// </summary>
    public class ServerObjects : MonoBehaviour
    {
        private void LateUpdate()
        {
            foreach (var identity in FindObjectsOfType<NetworkIdentity>())
            {
                if (identity.isServer && identity.transform.parent == null)
                {
                    DontDestroyOnLoad(identity.gameObject);
                }
            }
        }
    }
}
