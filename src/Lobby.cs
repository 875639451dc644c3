using System.Collections.Concurrent;

/// <summary>
/// The lobby server's registry of connected lobby players, keyed by session id.
/// </summary>
[System.Serializable]
public class Lobby
{
    public ConcurrentDictionary<string, LobbyPlayer> Players = new ConcurrentDictionary<string, LobbyPlayer>();
}
