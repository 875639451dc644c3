/*
 * Data shapes for player profiles, lobby and game server addresses, Mirror network messages,
 * backend and Twitch response bodies, and per-team runtime state. Classes marked Serializable can
 * be handled by Unity's serializer, and those deriving from NetworkMessage are sent over Mirror.
 * The only logic here is TeamData's constructor, which makes its collections ready for use.
 */
using Newtonsoft.Json;
using QFSW.QC;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    /// <summary>
    /// [field: SerializeField] targets the compiler-generated backing field, so Unity serializes
    /// these auto-properties and shows them in the Inspector.
    /// </summary>
    [field: SerializeField]
    public string Id { get; set; }
    [field: SerializeField]
    public string SessionId { get; set; }
    [field: SerializeField]
    public ulong SteamId { get; set; }
    [field: SerializeField]
    public string NickName { get; set; }
    [field: SerializeField]
    public bool IsReady { get; set; }
    [field: SerializeField]
    public Player PlayerServerObject { get; set; }
    [field: SerializeField]
    public GameObject PlayerClientObject { get; set; }
    [field: SerializeField]
    public LobbyPlayer PlayerLobbyObject { get; set; }
    [field: SerializeField]
    public PlayerType Type { get; set; }
    [field: SerializeField]
    public string Country { get; set; }
    [field: SerializeField]
    public string SteamLanguage { get; set; }
    [field: SerializeField]
    public string GameLanguage { get; set; }
    [field: SerializeField]
    public string TeamId { get; set; }
    [field: SerializeField]
    public string Currency { get; set; }
    [field: SerializeField]
    public float Gem { get; set; }
    [field: SerializeField]
    public string SelectedRunes { get; set; }
    /// <summary>
    /// Defaults to "Viking", so a new instance has a theme until another one is assigned.
    /// </summary>
    [field: SerializeField]
    public string CurrentTheme { get; set; } = "Viking";
    [field: SerializeField]
    public int WinCount { get; set; }
    [field: SerializeField]
    public bool IsTutorialPlayed { get; set; }
    [field: SerializeField]
    public int LanguageVersion { get; set; }
}
[System.Serializable]
public class LobbyData
{
    [SerializeField]
    public string SERVER_REGION;
    [SerializeField]
    public string SERVER_NAME;
    [SerializeField]
    public string SERVER_ADDRESS;
    [SerializeField]
    public int SERVER_PORT;
}
/// <summary>
/// Has the same server fields as LobbyData, plus team id, game type and difficulty for one match.
/// </summary>
[System.Serializable]
public class GameData
{
    [SerializeField]
    public string SERVER_REGION;
    [SerializeField]
    public string SERVER_NAME;
    [SerializeField]
    public string SERVER_ADDRESS;
    [SerializeField]
    public int SERVER_PORT;
    [SerializeField]
    public string TEAM_ID;
    [SerializeField]
    public GameTypes GameType;
    [SerializeField]
    public int Difficult;
}
/// <summary>
/// Pairs a team id with a Mirror client connection; the constructor just stores both.
/// </summary>
public class PlayerConnection
{
    public string TeamId;
    public Mirror.NetworkConnectionToClient Connection;
    public PlayerConnection(string teamId, Mirror.NetworkConnectionToClient connection)
    {
        TeamId = teamId;
        Connection = connection;
    }
}
/// <summary>
/// A Mirror message, so Mirror's generated serializer writes and reads its public fields when it is
/// sent.
/// </summary>
public class CreateGameResponse : Mirror.NetworkMessage
{
    public int GAME_ID;
    public int SERVER_ID;
    public string SERVER_NAME;
    public string SERVER_ADDRESS;
    public int SERVER_PORT;
    public string PLAYERS;
    public string GAME_GUID;
    public string API_URL;
}
/// <summary>
/// Describes a game: its ids, address and port, with players, teams and rooms as strings and also a
/// typed Players list.
/// </summary>
[System.Serializable]
public class GameDetailsResponse
{
    public int GAME_ID;
    public int SERVER_ID;
    public int SERVER_PORT;
    public string TEAMS;
    public string ROOMS;
    public string PLAYERS;
    public string SERVER_STATUS;
    public string SERVER_ADDRESS;
    public int GAME_FOUND;
    public int ROLE;
    public string GAME_GUID;
    public string GAME_TYPE;
    public int DIFFICULTY;
    public string WIN_COUNTS;
    public string API_URL;
    public List<PlayerTeamData> Players;
}
public class ExecuteServerResponse
{
    public string GAME_GUID;
    public string STATUS;
    public int GAME_ID;
}
/// <summary>
/// Both Serializable and a Mirror message, so the same Twitch credentials can be stored by Unity
/// and sent over the network.
/// </summary>
[System.Serializable]
public class TwitchData : Mirror.NetworkMessage
{
    public bool IsActivated;
    public string AccessToken;
    public string ChannelName;
    public string RefreshToken;
    public string ClientId;
    public string ClientSecret;
}
/// <summary>
/// The field names double as the JSON key names when this class is serialized.
/// </summary>
[System.Serializable]
public class WinCounts
{
    public string steam_id;
    public int win_count;
}
[System.Serializable]
public class TwitchPollData
{
    public string id;
    public string broadcaster_id;
    public string status;
}
/// <summary>
/// Uses properties rather than fields. Newtonsoft.Json reads and writes them, while Unity's own
/// serializer ignores properties.
/// </summary>
[System.Serializable]
public class TwitchPollOption
{
    public string id { get; set; }
    public int votes { get; set; }
}
[System.Serializable]
public class TwitchPollDataDetails
{
    public string id { get; set; }
    public List<TwitchPollOption> choices { get; set; }
    public string status { get; set; }
}
[System.Serializable]
public class TwitchPollResult
{
    /// <summary>
    /// Top-level poll reply: a data list of polls, each with its choices and vote counts.
    /// </summary>
    public List<TwitchPollDataDetails> data { get; set; }
}

/// <summary>
/// ProxyApi holds one address string per environment: Development, Beta and Production.
/// </summary>
[System.Serializable]
public class ProxyData
{
    public ProxyApi api { get; set; }
}
[System.Serializable]
public class ProxyApi
{
    public string Development { get; set; }
    public string Beta { get; set; }
    public string Production { get; set; }
}
/// <summary>
/// Runtime state for one team, identified by its Team number.
/// </summary>
public class TeamData
{
    public int Team { get; set; }
    public Castle Castle { get; set; }
    /// <summary>
    /// A concurrent dictionary lets players be added or removed from several threads without a
    /// separate lock.
    /// </summary>
    public System.Collections.Concurrent.ConcurrentDictionary<string, Player> Players { get; set; }
    public List<XWaypoint> Waypoints { get; set; }
    public int Balance { get; set; }
    public XResourceTypes ProductionLevel { get; set; }

    /// <summary>
    /// Creates empty Players and Waypoints collections so callers can add to them at once; Castle
    /// stays null and Balance stays 0 until set.
    /// </summary>
    public TeamData(int team)
    {
        Team = team;
        Players = new System.Collections.Concurrent.ConcurrentDictionary<string, Player>();
        Waypoints = new List<XWaypoint>();
    }
}
