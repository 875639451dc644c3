// Stand-in for Steamworks.NET (namespace Steamworks), written from the calls in src/ and from Heathen's stand-in
// (stubs/Heathen.cs), which delegates here. Steam is a sign-in service, so this is a plain local one: one user whose
// id, name, country and language come from settings (environment variables, see SteamStandIn), no friends, lobbies
// and achievements kept in memory, overlay calls printed to standard output. Callbacks are queued and delivered by
// SteamAPI.RunCallbacks. Micro-transactions are never authorized: nothing here raises MicroTxnAuthorizationResponse_t.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Steamworks
{
    /// <summary>
    /// The stand-in's own controls (not part of Steamworks.NET): the settings of the local user and Raise, which
    /// queues a callback for the next SteamAPI.RunCallbacks, as Steam would send one.
    /// Settings: STEAM_RUNNING (0 = Steam is not running, SteamAPI.Init fails), STEAM_ID (64-bit id, default
    /// 76561190000000001), STEAM_NAME (default "Player"), STEAM_COUNTRY (default "US"), STEAM_LANGUAGE (Steam UI and
    /// game language, default "english"), STEAM_APP_ID (default 480).
    /// </summary>
    public static class SteamStandIn
    {
        private static readonly object Gate = new object();
        private static readonly List<object> Queue = new List<object>();

        public static bool Running => Setting("STEAM_RUNNING", "1") != "0";

        public static ulong SteamId =>
            ulong.TryParse(Setting("STEAM_ID", ""), NumberStyles.None, CultureInfo.InvariantCulture, out ulong id) ? id : 76561190000000001UL;

        public static string Name => Setting("STEAM_NAME", "Player");

        public static string Country => Setting("STEAM_COUNTRY", "US");

        public static string Language => Setting("STEAM_LANGUAGE", "english");

        public static uint AppId =>
            uint.TryParse(Setting("STEAM_APP_ID", ""), NumberStyles.None, CultureInfo.InvariantCulture, out uint id) ? id : 480u;

        /// <summary>Queues a callback; the next SteamAPI.RunCallbacks hands it to every Callback&lt;T&gt; of its type.</summary>
        public static void Raise<T>(T callback) where T : struct
        {
            lock (Gate)
            {
                Queue.Add(callback);
            }
        }

        /// <summary>Forgets registered callbacks, queued callbacks, lobbies and achievements (for tests).</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                Queue.Clear();
            }

            CallbackRegistry.Clear();
            SteamMatchmaking.Clear();
            SteamUserStats.Clear();
            SteamAPI.Shutdown();
        }

        internal static object[] TakeQueued()
        {
            lock (Gate)
            {
                object[] queued = Queue.ToArray();
                Queue.Clear();
                return queued;
            }
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }
    }

    public static class SteamAPI
    {
        internal static bool Initialized;

        /// <summary>False when the settings say Steam is not running.</summary>
        public static bool Init()
        {
            Initialized = SteamStandIn.Running;
            return Initialized;
        }

        /// <summary>Delivers the queued callbacks to the registered handlers, in the order they were raised.</summary>
        public static void RunCallbacks()
        {
            if (!Initialized)
            {
                return;
            }

            foreach (object callback in SteamStandIn.TakeQueued())
            {
                CallbackRegistry.Dispatch(callback);
            }
        }

        public static void Shutdown()
        {
            Initialized = false;
        }
    }

    internal static class CallbackRegistry
    {
        private static readonly Dictionary<Type, List<Action<object>>> Handlers = new Dictionary<Type, List<Action<object>>>();

        internal static void Register(Type type, Action<object> handler)
        {
            lock (Handlers)
            {
                if (!Handlers.TryGetValue(type, out var list))
                {
                    list = new List<Action<object>>();
                    Handlers[type] = list;
                }

                list.Add(handler);
            }
        }

        internal static void Dispatch(object callback)
        {
            Action<object>[] handlers;
            lock (Handlers)
            {
                if (!Handlers.TryGetValue(callback.GetType(), out var list))
                {
                    return;
                }

                handlers = list.ToArray();
            }

            foreach (var handler in handlers)
            {
                handler(callback);
            }
        }

        internal static void Clear()
        {
            lock (Handlers)
            {
                Handlers.Clear();
            }
        }
    }

    /// <summary>A registration for one callback type; it stays registered for the life of the process.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func)
        {
            _func = func;
            CallbackRegistry.Register(typeof(T), callback => _func((T)callback));
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static explicit operator ulong(CSteamID id) => id.m_SteamID;

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;

        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;

        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;

        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);

        public override int GetHashCode() => m_SteamID.GetHashCode();

        public override string ToString() => m_SteamID.ToString(CultureInfo.InvariantCulture);
    }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;

        public override bool Equals(object obj) => obj is AppId_t other && Equals(other);

        public override int GetHashCode() => m_AppId.GetHashCode();

        public override string ToString() => m_AppId.ToString(CultureInfo.InvariantCulture);
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0,
        k_EPersonaStateOnline = 1
    }

    [Flags]
    public enum EPersonaChange
    {
        k_EPersonaChangeName = 0x0001,
        k_EPersonaChangeStatus = 0x0002
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04
    }

    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1
    }

    public struct SteamServersDisconnected_t
    {
    }

    public struct ClientGameServerDeny_t
    {
    }

    public struct IPCFailure_t
    {
    }

    public struct MicroTxnAuthorizationResponse_t
    {
        public const int k_iCallback = 152;
        public uint m_unAppID;
        public ulong m_ulOrderID;
        public byte m_bAuthorized;
    }

    public struct PersonaStateChange_t
    {
        public const int k_iCallback = 304;
        public ulong m_ulSteamID;
        public EPersonaChange m_nChangeFlags;
    }

    public struct GameOverlayActivated_t
    {
    }

    public struct GameServerChangeRequested_t
    {
        public const int k_iCallback = 332;
        public string m_rgchServer;
        public string m_rgchPassword;
    }

    public struct GameLobbyJoinRequested_t
    {
        public const int k_iCallback = 333;
        public CSteamID m_steamIDLobby;
        public CSteamID m_steamIDFriend;
    }

    public struct FriendRichPresenceUpdate_t
    {
        public const int k_iCallback = 336;
        public CSteamID m_steamIDFriend;
        public AppId_t m_nAppID;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public const int k_iCallback = 337;
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamStandIn.SteamId);
        }
    }

    /// <summary>The local user's persona; the friend list is empty, so any other id is an unknown, offline user.</summary>
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamStandIn.Name;
        }

        public static EPersonaState GetPersonaState()
        {
            return SteamAPI.Initialized ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
        }

        /// <summary>No friends: every index gives the nil id.</summary>
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return new CSteamID(0);
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return steamIDFriend.m_SteamID == SteamStandIn.SteamId ? SteamStandIn.Name : "";
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return steamIDFriend.m_SteamID == SteamStandIn.SteamId ? GetPersonaState() : EPersonaState.k_EPersonaStateOffline;
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            Console.WriteLine("Steam overlay: invite dialog lobby " + steamIDLobby);
        }

        public static void ActivateGameOverlayInviteDialogConnectString(string pchConnectString)
        {
            Console.WriteLine("Steam overlay: invite dialog " + pchConnectString);
        }
    }

    public static class SteamUtils
    {
        public static string GetIPCountry()
        {
            return SteamStandIn.Country;
        }

        public static string GetSteamUILanguage()
        {
            return SteamStandIn.Language;
        }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            return SteamStandIn.Language;
        }
    }

    /// <summary>Lobbies made here live in memory; creating one answers with LobbyCreated_t on the next RunCallbacks.</summary>
    public static class SteamMatchmaking
    {
        private const ulong LobbyIdBase = 0x0186000000000000UL;
        private static readonly Dictionary<ulong, Dictionary<string, string>> Lobbies = new Dictionary<ulong, Dictionary<string, string>>();
        private static uint _lastLobby;

        public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            ulong id;
            lock (Lobbies)
            {
                id = LobbyIdBase + ++_lastLobby;
                Lobbies[id] = new Dictionary<string, string>();
            }

            SteamStandIn.Raise(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
        }

        /// <summary>False for a lobby that was not made here.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            lock (Lobbies)
            {
                if (!Lobbies.TryGetValue(steamIDLobby.m_SteamID, out var data))
                {
                    return false;
                }

                data[pchKey] = pchValue;
                return true;
            }
        }

        internal static void Clear()
        {
            lock (Lobbies)
            {
                Lobbies.Clear();
            }
        }
    }

    /// <summary>Achievements kept in memory; StoreStats shows the overlay's unlock notice for each one newly set.</summary>
    public static class SteamUserStats
    {
        private static readonly HashSet<string> Achieved = new HashSet<string>();
        private static readonly HashSet<string> Stored = new HashSet<string>();

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.Initialized || string.IsNullOrEmpty(pchName))
            {
                return false;
            }

            lock (Achieved)
            {
                Achieved.Add(pchName);
            }

            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.Initialized)
            {
                return false;
            }

            lock (Achieved)
            {
                foreach (string name in Achieved)
                {
                    if (Stored.Add(name))
                    {
                        Console.WriteLine("Steam overlay: achievement unlocked " + name);
                    }
                }
            }

            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamAPI.Initialized)
            {
                return false;
            }

            if (bAchievementsToo)
            {
                Clear();
            }

            return true;
        }

        internal static void Clear()
        {
            lock (Achieved)
            {
                Achieved.Clear();
                Stored.Clear();
            }
        }
    }
}
