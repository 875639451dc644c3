/*
 * Holds the local client's player, lobby and game data objects and reacts to Steam connection
 * failures. Start registers three Steamworks callbacks, and each handler disconnects the Mirror
 * client and quits the application. Other code stores the server-side Player, client GameObject
 * and lobby entry here, and GameIsLoadad reads the load flag from the stored Player.
 */
using System.Collections;
using UnityEngine;
using Mirror;
using Steamworks;

public class CPlayerHelper : Singleton<CPlayerHelper> {
    public PlayerData Player;
    public LobbyData Lobby;
    public GameData Game;
    public TwitchData Twitch;

    public bool GameIsLoaded;
    
    public string Version;

    protected Callback<SteamServersDisconnected_t> m_SteamServersDisconnected;
    protected Callback<ClientGameServerDeny_t> m_GameServerDeny;
    protected Callback<IPCFailure_t> m_IPCFailure;

    void Start() {
        Version = Application.version;
        
        // The registrations are kept in fields so they stay referenced after Start returns.
        m_SteamServersDisconnected = Callback<SteamServersDisconnected_t>.Create(OnDisconnect);
        m_GameServerDeny = Callback<ClientGameServerDeny_t>.Create(OnDeny);
        m_IPCFailure = Callback<IPCFailure_t>.Create(OnError);
    }

    [Client]
    public void SetGameObject(Player serverObject, GameObject clientObject) {
        this.Player.PlayerServerObject = serverObject;
        this.Player.PlayerClientObject = clientObject;
    }

    public void SetLobbyObject(LobbyPlayer player) {
        this.Player.PlayerLobbyObject = player;
    }

    /// <summary>
    /// Yields once so it can run as a coroutine; the nickname is written before that yield.
    /// </summary>
    public IEnumerator HandleLobbyNickNameRoutine(string nickName) {
        Singleton<CPlayerHelper>.Instance.Player.NickName = nickName;
        yield return null;
    }

    /// <summary>
    /// Returns false rather than dereferencing when no player or server-side Player has been stored
    /// yet.
    /// </summary>
    public static bool GameIsLoadad() {
        if (Singleton<CPlayerHelper>.Instance.Player == null || Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject == null) {
            return false;
        }

        return Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.GameIsLoaded;
    }

    public void OnDisconnect(SteamServersDisconnected_t d)
    {
        NetworkClient.Disconnect();
        Application.Quit();
    }

    public void OnDeny(ClientGameServerDeny_t d)
    {
        NetworkClient.Disconnect();
        Application.Quit();
    }


    public void OnError(IPCFailure_t d)
    {
        NetworkClient.Disconnect();
        Application.Quit();
    }
}
