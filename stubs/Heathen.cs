// Stand-in for Heathen's Steamworks integration (HeathenEngineering.SteamworksIntegration, .API, .Unity), written from
// the calls in src/. Every member hands on to the Steamworks.NET stand-in (stubs/Steamworks.cs): the same local user,
// lobbies and in-memory achievements, and the same printed overlay.
using System;
using System.Collections.Generic;
using Steamworks;

namespace HeathenEngineering.SteamworksIntegration
{
    /// <summary>A Steam user by 64-bit id. With no friends, only the local user has a name and an online state.</summary>
    public struct UserData : IEquatable<UserData>
    {
        private readonly ulong _id;

        private UserData(ulong id)
        {
            _id = id;
        }

        public static UserData Me => Get(SteamUser.GetSteamID());

        public static UserData Get(CSteamID id)
        {
            return new UserData(id.m_SteamID);
        }

        public ulong SteamId => _id;

        public CSteamID cSteamId => new CSteamID(_id);

        /// <summary>The low 32 bits of the id.</summary>
        public uint AccountId => (uint)(_id & 0xFFFFFFFFUL);

        /// <summary>The friend code Steam shows, which is the account id.</summary>
        public uint FriendId => AccountId;

        public bool IsValid => _id != 0;

        public string Name => SteamFriends.GetFriendPersonaName(cSteamId);

        public EPersonaState State => SteamFriends.GetFriendPersonaState(cSteamId);

        /// <summary>The local user is playing this game while Steam runs; nobody else is known.</summary>
        public bool InGame => _id == SteamUser.GetSteamID().m_SteamID && SteamAPI.Initialized;

        public bool Equals(UserData other) => _id == other._id;

        public override bool Equals(object obj) => obj is UserData other && Equals(other);

        public override int GetHashCode() => _id.GetHashCode();

        public override string ToString() => _id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace HeathenEngineering.SteamworksIntegration.API
{
    public static class App
    {
        public static class Client
        {
            public static AppId_t Id => new AppId_t(SteamStandIn.AppId);

            /// <summary>The local user owns the licence.</summary>
            public static UserData Owner => UserData.Me;

            public static bool IsVACBanned => false;

            public static string CurrentGameLanguage => SteamApps.GetCurrentGameLanguage();

            /// <summary>0: not a build downloaded from Steam.</summary>
            public static int BuildId => 0;

            public static bool IsCybercafe => false;

            public static bool IsLowViolence => false;
        }
    }

    public static class Friends
    {
        public static class Client
        {
            public static string PersonaName => SteamFriends.GetPersonaName();

            public static EPersonaState PersonaState => SteamFriends.GetPersonaState();

            public static UserData GetFriendByIndex(int index, EFriendFlags flags)
            {
                return UserData.Get(SteamFriends.GetFriendByIndex(index, flags));
            }

            public static string GetFriendPersonaName(UserData userId)
            {
                return userId.Name;
            }

            public static EPersonaState GetFriendPersonaState(UserData userId)
            {
                return userId.State;
            }

            /// <summary>Nobody sets rich presence here, so every user's is empty.</summary>
            public static Dictionary<string, string> GetFriendRichPresence(UserData userId)
            {
                return new Dictionary<string, string>();
            }
        }
    }

    public static class User
    {
        public static class Client
        {
            public static UserData Id => UserData.Me;

            /// <summary>Would tell friends which server the user plays on; there are no friends to tell.</summary>
            public static void AdvertiseGame(UserData gameServerId, string ip, ushort port)
            {
            }
        }
    }

    public static class Utilities
    {
        public static class Client
        {
            public static string IpCountry => SteamUtils.GetIPCountry();

            public static string SteamUILanguage => SteamUtils.GetSteamUILanguage();
        }
    }

    public static class Overlay
    {
        public static class Client
        {
            /// <summary>Prints what the overlay would show, e.g. "Steam overlay: invite dialog -invite:12".</summary>
            public static void ActivateInviteDialog(string connectionString)
            {
                SteamFriends.ActivateGameOverlayInviteDialogConnectString(connectionString);
            }

            public static void ActivateInviteDialog(CSteamID lobbyId)
            {
                SteamFriends.ActivateGameOverlayInviteDialog(lobbyId);
            }
        }
    }

    public static class Matchmaking
    {
        public static class Client
        {
            public static bool SetLobbyData(CSteamID lobby, string key, string value)
            {
                return SteamMatchmaking.SetLobbyData(lobby, key, value);
            }
        }
    }

    public static class StatsAndAchievements
    {
        public static class Client
        {
            public static bool SetAchievement(string achievementApiName)
            {
                return SteamUserStats.SetAchievement(achievementApiName);
            }

            public static bool StoreStats()
            {
                return SteamUserStats.StoreStats();
            }

            public static bool ResetAllStats(bool achievementsToo)
            {
                return SteamUserStats.ResetAllStats(achievementsToo);
            }
        }
    }
}

namespace HeathenEngineering.SteamworksIntegration.Unity
{
    /// <summary>src/ names this namespace only in a using directive; this empty class keeps the namespace declared.</summary>
    public static class UnityNamespace
    {
    }
}
