/*
 * Test panel for Steam features, driven by UI buttons and Steam callbacks. Start registers eight
 * Steamworks.NET callbacks, but only when SteamManager reports Steam is initialized. The buttons
 * read user, app and friend data into the label, set or reset achievements, open the invite
 * overlay, or create a lobby. Creating a lobby is asynchronous: Steam later raises LobbyCreated_t,
 * and OnLobbyCreated then writes the host's ID into the lobby data and opens an invite dialog for
 * that lobby. The other callbacks log their data and overwrite the label, so it shows only the
 * latest event.
 */
using OL;
using Steamworks;
using TMPro;
using UnityEngine;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.API;
using HeathenEngineering.SteamworksIntegration.Unity;
public class GameTestScript : MonoBehaviour
{
    [SerializeField] private GameObject openOverlayWithLobby;
    [SerializeField] private GameObject openOverlay;
    [SerializeField] private GameObject RunFunctions;
    [SerializeField] private GameObject winAchievement;
    [SerializeField] private GameObject win100Achievement;
    [SerializeField] private GameObject loseAchievement;
    [SerializeField] private GameObject resetAchievement;
    [SerializeField] private TextMeshProUGUI label;


    /// <summary>
    /// Lobby data key for the host's Steam ID string; code that reads the host from a lobby has to
    /// use the same key.
    /// </summary>
    const string HostAddressKey = "HostAddress";

    /// <summary>
    /// The Callback objects live in fields so the registrations stay referenced for the component's
    /// lifetime.
    /// </summary>
    protected Callback<LobbyCreated_t> m_lobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;
    protected Callback<PersonaStateChange_t> m_PersonaStateChange;
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
    protected Callback<GameServerChangeRequested_t> m_GameServerChangeRequested;
    protected Callback<FriendRichPresenceUpdate_t> m_FriendRichPresenceUpdate;
    protected Callback<GameRichPresenceJoinRequested_t> m_GameRichPresenceJoinRequested;
    protected Callback<MicroTxnAuthorizationResponse_t> m_MicroTxnAuthorizationResponse;

    private void Start()
    {
        // Without an initialized Steam client no callbacks are registered, so none of the handlers
        // below ever run.
        if (!SteamManager.Initialized) { return; }

        m_lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        m_PersonaStateChange = Callback<PersonaStateChange_t>.Create(OnPersonaStateChange);
        m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        m_GameServerChangeRequested = Callback<GameServerChangeRequested_t>.Create(OnGameServerChangeRequested);
        m_FriendRichPresenceUpdate = Callback<FriendRichPresenceUpdate_t>.Create(OnFriendRichPresenceUpdate);
        m_GameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
        m_MicroTxnAuthorizationResponse = Callback<MicroTxnAuthorizationResponse_t>.Create(OnMicroTxnAuthorizationResponse);
    }

    /// <summary>
    /// Collects the local user's identity, state and account values, app properties, and the first
    /// immediate friend's name, state and rich presence, then writes them to the label one per
    /// line.
    /// </summary>
    public void OnFunctionsButton()
    {
        string mySteamName = Friends.Client.PersonaName;
        EPersonaState mySteamState = Friends.Client.PersonaState;
        UserData mySteamId = User.Client.Id;
        bool inGame = UserData.Me.InGame;
        string name = UserData.Me.Name;
        EPersonaState state = UserData.Me.State;
        UserData me = UserData.Me;
        var accountId = UserData.Me.AccountId;
        uint friendId2 = UserData.Me.FriendId;
        bool isValid = UserData.Me.IsValid;
        var appId = App.Client.Id;
        UserData owner = App.Client.Owner;
        bool isBanned = App.Client.IsVACBanned;
        string gameLang = App.Client.CurrentGameLanguage;
        int buildId = App.Client.BuildId;
        bool isCybercafe = App.Client.IsCybercafe;
        bool isLowViolence = App.Client.IsLowViolence;
        var friendFlag = EFriendFlags.k_EFriendFlagImmediate;
        // Only the friend at index 0 in the immediate-friends list is inspected.
        var friendId = Friends.Client.GetFriendByIndex(0, friendFlag);
        string friendName = Friends.Client.GetFriendPersonaName(friendId);
        var ipCountry = Utilities.Client.IpCountry;
        var steamUiLanguage = Utilities.Client.SteamUILanguage;
        var updatedState = Friends.Client.GetFriendPersonaState(friendId);
        var friendRichPresence = Friends.Client.GetFriendRichPresence(friendId);

        // Advertises the game with fixed values before the label is written.
        User.Client.AdvertiseGame(mySteamId, "123", 1111);
        label.text = "mySteamName: " + mySteamName +
            "\nmySteamState: " + mySteamState +
            "\nmySteamId: " + mySteamId +
            "\ninGame: " + inGame +
            "\nname: " + name +
            "\nstate: " + state +
            "\nme: " + me +
            "\naccountId: " + accountId +
            "\nfriendId2: " + friendId2 +
            "\nisValid: " + isValid +
            "\nAppId: " + appId +
            "\nowner: " + owner +
            "\nisBanned: " + isBanned +
            "\ngameLang: " + gameLang +
            "\nbuildId: " + buildId +
            "\nisCybercafe: " + isCybercafe +
            "\nisLowViolence: " + isLowViolence +
            "\nfriendFlag: " + friendFlag +
            "\nfriendId: " + friendId +
            "\nfriendName: " + friendName +
            "\nipCountry: " + ipCountry +
            "\nsteamUiLanguage: " + steamUiLanguage +
            "\nfriendPersonaState: " + updatedState +
            "\nfrinedRichPresence: " + friendRichPresence
            ;

    }

   

    public void OnLoseButton()
    {        
        // Each achievement button sets one achievement and then calls StoreStats, which uploads
        // the change to Steam; without it the set stays only in the local client.
        StatsAndAchievements.Client.SetAchievement("ACH_LOSE");
        StatsAndAchievements.Client.StoreStats();
    }

    public void OnWinButton()
    {
        StatsAndAchievements.Client.SetAchievement("ACH_WIN_ONE_GAME");
        StatsAndAchievements.Client.StoreStats();
    }

    public void OnMultiWinButton()
    {
        StatsAndAchievements.Client.SetAchievement("ACH_WIN_100_GAMES");
        StatsAndAchievements.Client.StoreStats();
    }

    public void OnResetButton()
    {
        // Passing true resets achievements as well as stats; no StoreStats call follows here.
        StatsAndAchievements.Client.ResetAllStats(true);
    }

    /// <summary>
    /// Fires when the user accepts a lobby invite from a friend; the handler only logs the lobby
    /// and friend IDs and does not join.
    /// </summary>
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
    {
        Debug.Log("[" + GameLobbyJoinRequested_t.k_iCallback + " - GameLobbyJoinRequested] - " + pCallback.m_steamIDLobby + " -- " + pCallback.m_steamIDFriend);
        label.text = "[" +  GameLobbyJoinRequested_t.k_iCallback + " - GameLobbyJoinRequested] - " + pCallback.m_steamIDLobby + " -- " + pCallback.m_steamIDFriend;
    }

    private void OnPersonaStateChange(PersonaStateChange_t pCallback)
    {
        Debug.Log("[" + PersonaStateChange_t.k_iCallback + " - PersonaStateChange] - " + pCallback.m_ulSteamID + " -- " + pCallback.m_nChangeFlags);
        label.text = "[" + PersonaStateChange_t.k_iCallback + " - PersonaStateChange] - " + pCallback.m_ulSteamID + " -- " + pCallback.m_nChangeFlags;
    }

    /// <summary>
    /// Overlay activation is registered, but the handler does nothing with it.
    /// </summary>
    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
    }

    /// <summary>
    /// The label also shows the password field, which the log line leaves out.
    /// </summary>
    private void OnGameServerChangeRequested(GameServerChangeRequested_t pCallback)
    {
        Debug.Log("[" + GameServerChangeRequested_t.k_iCallback + " - GameServerChangeRequested] - " + pCallback.m_rgchServer);
        label.text = "[" + GameServerChangeRequested_t.k_iCallback + " - GameServerChangeRequested] - " + pCallback.m_rgchServer + " -- " + pCallback.m_rgchPassword;
    }

    private void OnFriendRichPresenceUpdate(FriendRichPresenceUpdate_t pCallback)
    {
        Debug.Log("[" + FriendRichPresenceUpdate_t.k_iCallback + " - FriendRichPresenceUpdate] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_nAppID);
        label.text = "[" + FriendRichPresenceUpdate_t.k_iCallback + " - FriendRichPresenceUpdate] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_nAppID;
    }

    private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t pCallback)
    {
        Debug.Log("[" + GameRichPresenceJoinRequested_t.k_iCallback + " - GameRichPresenceJoinRequested] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_rgchConnect);
        label.text = "[" + GameRichPresenceJoinRequested_t.k_iCallback + " - GameRichPresenceJoinRequested] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_rgchConnect;
    }

    /// <summary>
    /// Shows the app ID, order ID and whether the purchase was authorized; nothing else acts on the
    /// result.
    /// </summary>
    private void OnMicroTxnAuthorizationResponse(MicroTxnAuthorizationResponse_t pCallback)
    {
        Debug.Log("[" + MicroTxnAuthorizationResponse_t.k_iCallback + " - ödeme] - " + pCallback.m_unAppID + " -- " + pCallback.m_ulOrderID + " -- " + pCallback.m_bAuthorized);
        label.text = "[" + MicroTxnAuthorizationResponse_t.k_iCallback + " - ödeme] - " + pCallback.m_unAppID + " -- " + pCallback.m_ulOrderID + " -- " + pCallback.m_bAuthorized;
    }

    public void OnOverlayButton()
    {
        // Opens the invite dialog with a connect string, not tied to any lobby.
        Overlay.Client.ActivateInviteDialog("connString");
    }
    public void OnOverlayWithLobbyButton()
    {
        // Asks for a friends-only lobby with at most 8 members; the result arrives later through
        // m_lobbyCreated.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 8);
    }

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
         // A failed creation returns silently, with no log or label update.
         if (callback.m_eResult != EResult.k_EResultOK)
        {
            return;
        }
        // The host is recorded as the local user's Steam ID string under HostAddressKey before the
        // invite dialog opens for the new lobby.
        Matchmaking.Client.SetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), HostAddressKey, User.Client.Id.ToString());
        Overlay.Client.ActivateInviteDialog(new CSteamID(callback.m_ulSteamIDLobby));
    }
}
