// Stand-in for the Mirror networking library (Mirror, with its Telepathy transport and NetworkTeam): a plain host mode
// with no transport, written from the calls in src/. Every role runs in this one process: a server started by a
// NetworkManager listens at its address and its TelepathyTransport's port; a client started at an address and port is
// connected, on the next frame, to the server listening there (or is told it was disconnected when none listens).
// Messages sent with NetworkClient.Send reach the handler that the client's server registered; Spawn, Destroy and
// AddPlayerForConnection act on the objects directly. [Command] methods are direct calls, refused when the calling
// client does not own the object, and a [SyncVar] is its field. Another machine's client (RemoteClient, the
// stand-in's own) connects through a connection of its own: a [TargetRpc] addressed to it, and a [ClientRpc] on an
// object that it observes, reach it instead of running here (Harmony patches the Rpc methods as Mirror's weaver
// rewrites them). With TeamInterestManagement on a server's manager, a client observes only the objects of its
// player's team (NetworkTeam), those shown to all and its own.
//
// Several servers may listen at once (the lobby server and a match's game server). NetworkServer's static calls act
// on the server whose code is running (its start, its message handlers, its connect and disconnect callbacks);
// outside those, on the most recently started server still listening. A connection or a spawned object always
// belongs to the server that made it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    /// <summary>A synchronised list: host mode shares the one instance, so it is a plain list.</summary>
    public class SyncList<T> : List<T>
    {
    }

    /// <summary>A synchronised dictionary: host mode shares the one instance, so it is a plain dictionary.</summary>
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    public enum SyncMode
    {
        Observers,
        Owner
    }

    public enum SyncDirection
    {
        ServerToClient,
        ClientToServer
    }

    public enum PlayerSpawnMethod
    {
        Random,
        RoundRobin
    }

    /// <summary>A running server: the manager that started it, where it listens, its connections, handlers and spawned objects.</summary>
    internal sealed class HostServer
    {
        public NetworkManager Manager;
        public string Address;
        public ushort Port;
        public int MaxConnections;
        public bool Listening;
        public int NextConnectionId = 1;
        public readonly Dictionary<int, NetworkConnectionToClient> Connections = new Dictionary<int, NetworkConnectionToClient>();
        public readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> Handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();
        public readonly Dictionary<uint, NetworkIdentity> Spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>The server-side connection of this process's client while it is connected here.</summary>
        public NetworkConnectionToClient LocalClient;

        /// <summary>Mirror's team interest management: a connection observes the objects of its player's team.</summary>
        public bool Observes(NetworkConnectionToClient conn, NetworkIdentity identity)
        {
            var team = identity.GetComponent<NetworkTeam>();
            if (Manager == null || Manager.GetComponent<TeamInterestManagement>() == null || team == null || team.forceShown ||
                string.IsNullOrEmpty(team.teamId) || identity.connectionToClient == conn)
            {
                return true;
            }

            return conn.identity != null && conn.identity.GetComponent<NetworkTeam>()?.teamId == team.teamId;
        }
    }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        internal readonly HostServer Server;
        internal ClientSession Session;
        internal RemoteClient Remote;

        internal NetworkConnectionToClient(HostServer server, int connectionId)
        {
            Server = server;
            this.connectionId = connectionId;
        }

        /// <summary>True while this process's client is connected through this connection.</summary>
        internal bool IsLocal => Server.LocalClient == this;

        /// <summary>The server drops this client; both sides hear of it on the next frame.</summary>
        public void Disconnect()
        {
            Remote?.Disconnect();
            if (Session != null)
            {
                NetworkClient.BeginDisconnect(Session);
            }
        }

        public override string ToString()
        {
            return "connection(" + connectionId + ")";
        }
    }

    public static class NetworkServer
    {
        internal static readonly List<HostServer> Servers = new List<HostServer>();
        private static HostServer _running;
        private static uint _nextNetId = 1;

        /// <summary>The server that static calls act on: the one whose code runs now, else the last one started.</summary>
        internal static HostServer Current => _running ?? Servers.LastOrDefault(s => s.Listening);

        internal static void Run(HostServer server, Action action)
        {
            var previous = _running;
            _running = server;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            finally
            {
                _running = previous;
            }
        }

        /// <summary>The server listening at this port whose host this address names (Telepathy listens on every interface).</summary>
        internal static HostServer ListeningAt(string address, ushort port)
        {
            return Servers.FirstOrDefault(s => s.Listening && s.Port == port && SameHost(address, s.Address));
        }

        private static bool SameHost(string a, string b)
        {
            if (string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return IsThisHost(a) && IsThisHost(b);
        }

        private static bool IsThisHost(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return true;
            }

            address = address.Trim().ToLowerInvariant();
            return address == "localhost" || address == "0.0.0.0" || address == "::" || address == "::1" ||
                   address.StartsWith("127.") || address == Environment.MachineName.ToLowerInvariant();
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            var server = Current;
            if (server == null)
            {
                Debug.LogWarning("NetworkServer.RegisterHandler<" + typeof(T).Name + ">: no server is running.");
                return;
            }

            server.Handlers[typeof(T)] = (conn, message) => handler(conn, (T)message);
        }

        internal static void Deliver(HostServer server, NetworkConnectionToClient conn, object message)
        {
            if (!server.Handlers.TryGetValue(message.GetType(), out var handler))
            {
                Debug.LogWarning("NetworkServer: no handler for message " + message.GetType().Name + " from " + conn + ".");
                return;
            }

            var previous = _running;
            _running = server;
            try
            {
                handler(conn, message);
            }
            catch (Exception e)
            {
                // As Mirror does, a handler that throws costs the sender its connection.
                Debug.LogError("Disconnecting " + conn + " after an exception in the handler for " + message.GetType().Name + ": " + e);
                conn.Disconnect();
            }
            finally
            {
                _running = previous;
            }
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            var server = ownerConnection != null ? ownerConnection.Server : Current;
            if (server == null || !server.Listening)
            {
                Debug.LogError("NetworkServer.Spawn " + obj?.name + ": no server is running.");
                return;
            }

            var identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogError("NetworkServer.Spawn " + obj?.name + ": the object has no NetworkIdentity.");
                return;
            }

            if (identity.IsSpawned)
            {
                Debug.LogWarning("NetworkServer.Spawn " + obj.name + ": already spawned with netId " + identity.netId + ".");
                return;
            }

            identity.netId = _nextNetId++;
            identity.Server = server;
            identity.connectionToClient = ownerConnection;
            server.Spawned[identity.netId] = identity;
            ownerConnection?.owned.Add(identity);

            Run(server, () => identity.StartServerSide());
            if (server.LocalClient != null)
            {
                identity.StartClientSide();
            }
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (conn == null || !conn.Server.Connections.ContainsKey(conn.connectionId))
            {
                Debug.LogWarning("NetworkServer.AddPlayerForConnection: the connection is not connected.");
                return false;
            }

            var identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogError("NetworkServer.AddPlayerForConnection " + player?.name + ": the player has no NetworkIdentity.");
                return false;
            }

            if (conn.identity != null)
            {
                Debug.LogWarning("NetworkServer.AddPlayerForConnection: " + conn + " already has a player.");
                return false;
            }

            // Set before spawning, so the player is the connection's local player when its callbacks run.
            conn.identity = identity;
            Spawn(player, conn);
            return true;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                Unspawn(identity);
            }

            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>Takes a spawned object off its server: client side first, then the server side.</summary>
        internal static void Unspawn(NetworkIdentity identity)
        {
            if (!identity.IsSpawned)
            {
                return;
            }

            var server = identity.Server;
            identity._wasClient = identity.isClient;
            if (server.LocalClient != null)
            {
                identity.StopClientSide();
            }

            Run(server, () => identity.StopServerSide());

            server.Spawned.Remove(identity.netId);
            var owner = identity.connectionToClient;
            if (owner != null)
            {
                owner.owned.Remove(identity);
                if (owner.identity == identity)
                {
                    owner.identity = null;
                }
            }
        }

        /// <summary>Mirror's default for a client that left: every object it still owns is destroyed.</summary>
        internal static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (var identity in conn.owned.ToList())
            {
                if (identity != null)
                {
                    Destroy(identity.gameObject);
                }
            }

            conn.owned.Clear();
            conn.identity = null;
        }

        /// <summary>A client's connection arrives (set up by the client's side first); the server's manager hears of it.</summary>
        internal static NetworkConnectionToClient AddConnection(HostServer server, Action<NetworkConnectionToClient> client)
        {
            var conn = new NetworkConnectionToClient(server, server.NextConnectionId++);
            client(conn);
            server.Connections[conn.connectionId] = conn;
            if (server.Manager != null)
            {
                Run(server, () => server.Manager.OnServerConnect(conn));
            }

            return conn;
        }

        /// <summary>A client's connection is gone; the server's manager hears of it (without one, what it owned is destroyed).</summary>
        internal static void RemoveConnection(NetworkConnectionToClient conn)
        {
            if (!conn.Server.Connections.Remove(conn.connectionId))
            {
                return;
            }

            if (conn.Server.Manager != null)
            {
                Run(conn.Server, () => conn.Server.Manager.OnServerDisconnect(conn));
            }
            else
            {
                DestroyPlayerForConnection(conn);
            }
        }

        internal static HostServer Listen(NetworkManager manager, string address, ushort port, int maxConnections)
        {
            RpcRouting.Patch();
            if (Servers.Any(s => s.Listening && s.Port == port))
            {
                Debug.LogError("Server could not start: port " + port + " is already in use.");
                return null;
            }

            var server = new HostServer
            {
                Manager = manager,
                Address = address,
                Port = port,
                MaxConnections = maxConnections,
                Listening = true
            };
            Servers.Add(server);
            return server;
        }

        /// <summary>Stops listening: the connected client is dropped and every spawned object is destroyed.</summary>
        internal static void Shutdown(HostServer server)
        {
            foreach (var identity in server.Spawned.Values.ToList())
            {
                Destroy(identity.gameObject);
            }

            server.Listening = false;
            server.LocalClient = null;
            var connections = server.Connections.Values.ToList();
            server.Connections.Clear();
            foreach (var conn in connections)
            {
                // Already gone from the server, so only the client hears of it.
                conn.Disconnect();
            }

            server.Handlers.Clear();
            Servers.Remove(server);
        }
    }

    /// <summary>One attempt of this process's client to connect to a server, from StartClient until it ends.</summary>
    internal sealed class ClientSession
    {
        public enum States
        {
            Connecting,
            Connected,
            Disconnecting,
            Ended
        }

        public NetworkManager Manager;
        public string Address;
        public ushort Port;
        public States State;
        public NetworkConnectionToClient ServerConnection;
    }

    public static class NetworkClient
    {
        internal static ClientSession Session;
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static bool _hooked;

        internal static bool Active => Session != null && (Session.State == ClientSession.States.Connecting || Session.State == ClientSession.States.Connected);

        internal static void Connect(NetworkManager manager, string address, ushort port)
        {
            if (Active)
            {
                Debug.LogWarning("NetworkClient: already connecting or connected.");
                return;
            }

            var session = new ClientSession
            {
                Manager = manager,
                Address = address,
                Port = port,
                State = ClientSession.States.Connecting
            };
            Session = session;
            Later(() => FinishConnect(session));
        }

        public static void Disconnect()
        {
            if (Active)
            {
                BeginDisconnect(Session);
            }
        }

        /// <summary>
        /// This process's client ends with its world (the start's Stop): a connect or disconnect still under way
        /// completes nowhere, as when the process ends.
        /// </summary>
        public static void Reset()
        {
            Pending.Clear();
            Session = null;
        }

        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (Session == null || Session.State != ClientSession.States.Connected)
            {
                Debug.LogError("NetworkClient.Send " + typeof(T).Name + ": not connected to a server.");
                return;
            }

            var conn = Session.ServerConnection;
            NetworkServer.Deliver(conn.Server, conn, message);
        }

        internal static void BeginDisconnect(ClientSession session)
        {
            if (session.State == ClientSession.States.Connecting || session.State == ClientSession.States.Connected)
            {
                session.State = ClientSession.States.Disconnecting;
                Later(() => FinishDisconnect(session));
            }
        }

        private static void FinishConnect(ClientSession session)
        {
            if (session.State != ClientSession.States.Connecting)
            {
                return;
            }

            var server = NetworkServer.ListeningAt(session.Address, session.Port);
            if (server == null || server.Connections.Count >= server.MaxConnections)
            {
                Debug.LogWarning("NetworkClient: could not connect to " + session.Address + ":" + session.Port + ".");
                End(session);
                return;
            }

            var conn = NetworkServer.AddConnection(server, c => c.Session = session);
            session.ServerConnection = conn;
            session.State = ClientSession.States.Connected;

            // The client is ready: the server's objects now have their client side here too.
            server.LocalClient = conn;
            foreach (var identity in server.Spawned.Values.ToList())
            {
                identity.StartClientSide();
                identity.StartScriptsAsClient();
            }

            if (session.Manager != null)
            {
                Call(() => session.Manager.OnClientConnect());
            }
        }

        private static void FinishDisconnect(ClientSession session)
        {
            var conn = session.ServerConnection;
            if (conn != null && conn.Server.Connections.ContainsKey(conn.connectionId))
            {
                foreach (var identity in conn.Server.Spawned.Values.ToList())
                {
                    identity.StopClientSide();
                }

                conn.Server.LocalClient = null;
                NetworkServer.RemoveConnection(conn);
            }

            End(session);
        }

        private static void End(ClientSession session)
        {
            session.State = ClientSession.States.Ended;
            if (Session == session)
            {
                Session = null;
            }

            if (session.Manager != null)
            {
                Call(() => session.Manager.OnClientDisconnect());
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>Connects and disconnects complete on the next frame, as a transport's events would arrive.</summary>
        private static void Later(Action action)
        {
            Pending.Enqueue(action);
            if (!_hooked)
            {
                _hooked = true;
                Engine.Frame += OnFrame;
            }
        }

        private static void OnFrame()
        {
            var count = Pending.Count;
            for (var i = 0; i < count; i++)
            {
                Pending.Dequeue()();
            }

            if (Pending.Count == 0)
            {
                Engine.Frame -= OnFrame;
                _hooked = false;
            }
        }
    }

    /// <summary>
    /// Another machine's client, connected to a server of this process through a connection of its own (the
    /// stand-in's own): it sends messages and calls its player's Commands, and prints each Rpc that reaches it, as
    /// its screen is on that machine.
    /// </summary>
    public sealed class RemoteClient
    {
        public readonly string Name;
        public readonly List<string> Received = new List<string>();
        /// <summary>The arguments of the last call of each Rpc that reached it, as its client code reads them.</summary>
        public readonly Dictionary<string, object[]> LastReceived = new Dictionary<string, object[]>();
        public NetworkConnectionToClient Connection { get; internal set; }

        private RemoteClient(string name)
        {
            Name = name;
        }

        public GameObject Player => Connection?.identity != null ? Connection.identity.gameObject : null;

        public static RemoteClient Connect(string name, string address, ushort port)
        {
            var client = new RemoteClient(name);
            var server = NetworkServer.ListeningAt(address, port);
            if (server == null || server.Connections.Count >= server.MaxConnections)
            {
                Debug.LogWarning(name + ": could not connect to " + address + ":" + port + ".");
                return client;
            }

            client.Connection = NetworkServer.AddConnection(server, c => c.Remote = client);
            return client;
        }

        /// <summary>The remote client whose call (Call) is running: its Commands are sent through its connection.</summary>
        internal static RemoteClient Calling;

        /// <summary>A call of this client's code, e.g. a Command of its player.</summary>
        public void Call(Action call)
        {
            var outer = Calling;
            Calling = this;
            try
            {
                call();
            }
            finally
            {
                Calling = outer;
            }
        }

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (Connection != null)
            {
                NetworkServer.Deliver(Connection.Server, Connection, message);
            }
        }

        public void Disconnect()
        {
            var conn = Connection;
            Connection = null;
            if (conn != null)
            {
                NetworkServer.RemoveConnection(conn);
            }
        }

        internal void Receive(MethodBase rpc, object[] args)
        {
            if (Connection == null)
            {
                return;
            }

            var shown = args.Where(x => !(x is NetworkConnectionToClient)).Select(x =>
            {
                var text = x is UnityEngine.Object o ? o.name : x is string || x == null || x.GetType().IsPrimitive || x.GetType().IsEnum
                    ? x?.ToString() : JsonConvert.SerializeObject(x);
                return text != null && text.Length > 120 ? text.Substring(0, 120) + "…" : text;
            });
            LastReceived[rpc.Name] = args;
            var line = (rpc.Name + " " + string.Join(" ", shown)).Trim();
            Received.Add(line);
            Console.WriteLine("[" + Name + "] " + line);
        }
    }

    /// <summary>
    /// What Mirror's weaver does to Rpc methods, done when the first server starts: a TargetRpc runs here only when
    /// it is addressed to this process's client, else it reaches the remote client it is addressed to; a ClientRpc
    /// reaches every remote client that observes the object, and runs here unless this process's client is
    /// connected and does not observe it.
    /// </summary>
    internal static class RpcRouting
    {
        private static bool _patched;

        internal static void Patch()
        {
            if (_patched)
            {
                return;
            }

            _patched = true;
            var harmony = new Harmony("stand-in.mirror.rpc");
            var methods = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(NetworkBehaviour).IsAssignableFrom(t) && !t.ContainsGenericParameters)
                .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            foreach (var method in methods.Where(m => !m.IsAbstract && !m.IsGenericMethod))
            {
                var prefix = method.IsDefined(typeof(TargetRpcAttribute)) ? nameof(TargetRpc)
                    : method.IsDefined(typeof(ClientRpcAttribute)) ? nameof(ClientRpc)
                    : method.IsDefined(typeof(CommandAttribute)) ? nameof(Command) : null;
                if (prefix != null)
                {
                    harmony.Patch(method, prefix: new HarmonyMethod(typeof(RpcRouting).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)),
                        finalizer: prefix == nameof(ClientRpc) ? new HarmonyMethod(typeof(RpcRouting).GetMethod(nameof(ClientRpcEnded), BindingFlags.Static | BindingFlags.NonPublic)) : null);
                }
            }
        }

        private static bool TargetRpc(object __instance, object[] __args, MethodBase __originalMethod)
        {
            var parameters = __originalMethod.GetParameters();
            var conn = parameters.Length > 0 && typeof(NetworkConnectionToClient).IsAssignableFrom(parameters[0].ParameterType)
                ? __args[0] as NetworkConnectionToClient : null;
            conn = conn ?? ((NetworkBehaviour)__instance).connectionToClient;
            if (conn?.Remote == null)
            {
                return true;
            }

            conn.Remote.Receive(__originalMethod, __args);
            return false;
        }

        /// <summary>The ClientRpcs whose bodies run here, by object and name: an override's base call runs only the base's body.</summary>
        private static readonly HashSet<(object, string)> RunningRpcs = new HashSet<(object, string)>();

        private static bool ClientRpc(object __instance, object[] __args, MethodBase __originalMethod, out bool __state)
        {
            __state = false;
            var identity = ((NetworkBehaviour)__instance).netIdentity;
            if (identity == null || !identity.IsSpawned || RunningRpcs.Contains((__instance, __originalMethod.Name)))
            {
                return true;
            }

            var server = identity.Server;
            foreach (var conn in server.Connections.Values.Where(c => c.Remote != null && server.Observes(c, identity)).ToList())
            {
                conn.Remote.Receive(__originalMethod, __args);
            }

            __state = server.LocalClient == null || server.Observes(server.LocalClient, identity);
            if (__state)
            {
                RunningRpcs.Add((__instance, __originalMethod.Name));
            }

            return __state;
        }

        private static void ClientRpcEnded(object __instance, MethodBase __originalMethod, bool __state)
        {
            if (__state)
            {
                RunningRpcs.Remove((__instance, __originalMethod.Name));
            }
        }

        /// <summary>
        /// A Command that requires authority runs only when the calling client (a remote client calling, else this
        /// process's) owns the object; else it is refused with Mirror's warning.
        /// </summary>
        private static bool Command(object __instance, MethodBase __originalMethod)
        {
            var identity = ((NetworkBehaviour)__instance).netIdentity;
            if (identity == null || !identity.IsSpawned || !__originalMethod.GetCustomAttribute<CommandAttribute>().requiresAuthority)
            {
                return true;
            }

            var caller = RemoteClient.Calling != null ? RemoteClient.Calling.Connection : identity.Server.LocalClient;
            if (caller != null && identity.connectionToClient == caller)
            {
                return true;
            }

            Debug.LogWarning("Command " + __originalMethod.DeclaringType.Name + "." + __originalMethod.Name + " called on " + identity.name + " without authority.");
            return false;
        }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        internal HostServer Server;

        internal bool IsSpawned => Server != null && Server.Spawned.TryGetValue(netId, out var spawned) && spawned == this;

        public bool isServer => IsSpawned && Server.Listening;
        public bool isClient => IsSpawned ? Server.LocalClient != null && Server.Observes(Server.LocalClient, this) : _wasClient;

        /// <summary>An object taken off its server is destroyed with it: its OnDestroy still knows it was on the client.</summary>
        internal bool _wasClient;
        public bool isOwned => isClient && connectionToClient != null && connectionToClient.IsLocal;
        public bool isLocalPlayer => isOwned && connectionToClient.identity == this;

        public bool AssignClientAuthority(NetworkConnectionToClient conn)
        {
            if (!isServer)
            {
                Debug.LogError("AssignClientAuthority " + name + ": the object is not spawned on a server.");
                return false;
            }

            if (conn == null)
            {
                Debug.LogError("AssignClientAuthority " + name + ": no connection given.");
                return false;
            }

            if (connectionToClient != null && connectionToClient != conn)
            {
                Debug.LogError("AssignClientAuthority " + name + ": already owned by " + connectionToClient + "; remove its authority first.");
                return false;
            }

            if (connectionToClient == conn)
            {
                return true;
            }

            connectionToClient = conn;
            conn.owned.Add(this);
            if (isOwned)
            {
                ForEachBehaviour(b => b.OnStartAuthority());
            }

            return true;
        }

        public void RemoveClientAuthority()
        {
            if (!isServer)
            {
                Debug.LogError("RemoveClientAuthority " + name + ": the object is not spawned on a server.");
                return;
            }

            if (connectionToClient == null)
            {
                return;
            }

            if (connectionToClient.identity == this)
            {
                Debug.LogError("RemoveClientAuthority " + name + ": a player object keeps its owner.");
                return;
            }

            if (isOwned)
            {
                ForEachBehaviour(b => b.OnStopAuthority());
            }

            connectionToClient.owned.Remove(this);
            connectionToClient = null;
        }

        internal void StartServerSide()
        {
            ForEachBehaviour(b => b.OnStartServer());
        }

        internal void StopServerSide()
        {
            ForEachBehaviour(b => b.OnStopServer());
        }

        internal void StartClientSide()
        {
            ForEachBehaviour(b => b.OnStartClient());
            if (isOwned)
            {
                ForEachBehaviour(b => b.OnStartAuthority());
            }

            if (isLocalPlayer)
            {
                ForEachBehaviour(b => b.OnStartLocalPlayer());
            }
        }

        /// <summary>
        /// The object spawns for this process's client after its scripts started on the server: on the client's
        /// machine they start there, so a script whose Start asks isClient starts again (before its next Update).
        /// </summary>
        internal void StartScriptsAsClient()
        {
            var isClient = typeof(NetworkBehaviour).GetProperty(nameof(NetworkBehaviour.isClient)).GetMethod;
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true).Where(x => x.m_Started && x.m_Life.Start != null))
            {
                var start = behaviour.m_Life.Start;
                var il = start.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                behaviour.m_Started = !Enumerable.Range(0, Math.Max(0, il.Length - 4))
                    .Any(i => (il[i] == 0x28 || il[i] == 0x6F) && Resolve(start.Module, BitConverter.ToInt32(il, i + 1)) == isClient);
            }
        }

        private static MethodBase Resolve(Module module, int token)
        {
            try { return module.ResolveMethod(token); } catch (Exception) { return null; }
        }

        internal void StopClientSide()
        {
            if (isOwned)
            {
                ForEachBehaviour(b => b.OnStopAuthority());
            }

            ForEachBehaviour(b => b.OnStopClient());
        }

        /// <summary>The object's NetworkBehaviours, its children's included, as Mirror gathers them.</summary>
        private void ForEachBehaviour(Action<NetworkBehaviour> action)
        {
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                try
                {
                    action(behaviour);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        private void OnDestroy()
        {
            // Destroyed without NetworkServer.Destroy (a scene change, Object.Destroy): it leaves its server all the same.
            NetworkServer.Unspawn(this);
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public SyncMode syncMode = SyncMode.Observers;
        public SyncDirection syncDirection = SyncDirection.ServerToClient;

        /// <summary>The NetworkIdentity on this object or the nearest parent, as Mirror assigns it (still there in OnDestroy).</summary>
        public NetworkIdentity netIdentity
        {
            get
            {
                for (var t = transform; !ReferenceEquals(t, null); t = t.parent)
                {
                    var identity = t.GetComponent<NetworkIdentity>();
                    if (!ReferenceEquals(identity, null))
                    {
                        return identity;
                    }
                }

                return null;
            }
        }

        public uint netId => netIdentity?.netId ?? 0;
        public bool isServer => netIdentity?.isServer ?? false;
        public bool isClient => netIdentity?.isClient ?? false;
        public bool isOwned => netIdentity?.isOwned ?? false;
        public bool isLocalPlayer => netIdentity?.isLocalPlayer ?? false;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual void OnStopAuthority()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }
    }

    /// <summary>Keeps the object's transform in step between server and clients: host mode shares the one transform.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
    }

    /// <summary>Names the team an object belongs to, for Mirror's team interest management.</summary>
    public class NetworkTeam : NetworkBehaviour
    {
        public string teamId = string.Empty;
        public bool forceShown;
    }

    /// <summary>On a server's manager: each client observes only its team's objects (HostServer.Observes).</summary>
    public class TeamInterestManagement : MonoBehaviour
    {
    }

    /// <summary>Mirror's on-screen round-trip time display; nothing to measure in one process.</summary>
    public class NetworkPingDisplay : MonoBehaviour
    {
    }

    public class TelepathyTransport : MonoBehaviour
    {
        public ushort port = 7777;
    }

    public class NetworkManager : MonoBehaviour
    {
        public bool autoStartServerBuild = true;
        public int sendRate = 60;
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public GameObject playerPrefab;
        public PlayerSpawnMethod playerSpawnMethod;
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        private HostServer _server;

        public virtual void Awake()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Update()
        {
        }

        /// <summary>A manager that goes away takes its server and its client with it, as its process would.</summary>
        public virtual void OnDestroy()
        {
            StopClient();
            StopServer();
        }

        private bool TryGetPort(out ushort port)
        {
            var transport = GetComponent<TelepathyTransport>();
            port = transport != null ? transport.port : (ushort)0;
            if (transport == null)
            {
                Debug.LogError(name + ": no TelepathyTransport on the NetworkManager.");
            }

            return transport != null;
        }

        public void StartServer()
        {
            if (_server != null)
            {
                Debug.LogWarning(name + ": server already started.");
                return;
            }

            if (!TryGetPort(out var port))
            {
                return;
            }

            _server = NetworkServer.Listen(this, networkAddress, port, maxConnections);
            if (_server != null)
            {
                NetworkServer.Run(_server, OnStartServer);
            }
        }

        public void StopServer()
        {
            if (_server == null)
            {
                return;
            }

            var server = _server;
            _server = null;
            NetworkServer.Run(server, OnStopServer);
            NetworkServer.Shutdown(server);
        }

        public void StartClient()
        {
            if (TryGetPort(out var port))
            {
                NetworkClient.Connect(this, networkAddress, port);
            }
        }

        public void StopClient()
        {
            if (NetworkClient.Session != null && NetworkClient.Session.Manager == this)
            {
                NetworkClient.Disconnect();
            }
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnServerConnect(NetworkConnectionToClient conn)
        {
        }

        /// <summary>The client asked for a player. This stand-in's client never asks: the game spawns players from its own messages.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
        }

        /// <summary>Mirror's default: the objects that the leaving client still owns are destroyed.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        public virtual void OnClientConnect()
        {
        }

        public virtual void OnClientDisconnect()
        {
        }
    }
}

namespace Mirror.Authenticators
{
    // src/ only imports this namespace (BottomPanel.cs); it uses none of its authenticators.
    internal static class NamespaceMarker
    {
    }
}

namespace Mirror.RemoteCalls
{
    // src/ only imports this namespace (Minion.cs); remote calls are direct calls in this stand-in.
    internal static class NamespaceMarker
    {
    }
}
