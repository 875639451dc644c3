/*
 * Runs the startup sequence from Steam to the lobby or a running game, advancing a progress bar
 * and status text at each step. Once Steam is initialized, Update reads the Steam profile,
 * connects to the proxy and sends the login. Each server response handler stores its results in
 * CPlayerHelper and sends the next request, in the order login, Steam user info, active-game
 * check, then lobby data. A found game opens the game screen; otherwise the lobby data opens the
 * lobby. Steam invite and purchase-authorization callbacks are also handled here.
 */
using DG.Tweening;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.API;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoginHelper : MonoBehaviour
{
    /// <summary>
    /// Set on the first frame Steam is initialized, so the Steam data read and the login happen
    /// once.
    /// </summary>
    private bool _steamLoaded;
    public float ProgressStep = 0.2f;
    protected Callback<FriendRichPresenceUpdate_t> m_FriendRichPresenceUpdate;
    protected Callback<GameRichPresenceJoinRequested_t> m_GameRichPresenceJoinRequested;
    protected Callback<MicroTxnAuthorizationResponse_t> m_MicroTxnAuthorizationResponse;
    private string _defaultLanguage;
    public Image ProgressBar;
    public TextMeshProUGUI LoadingText;
    private Tween _tween;

    /// <summary>
    /// Without Steam, no callbacks or event handlers are registered here; Update registers them
    /// once Steam is up.
    /// </summary>
    private void Start()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        SetLoadingText("Steam Initializing");
        m_FriendRichPresenceUpdate =
            Callback<FriendRichPresenceUpdate_t>.Create(OnFriendRichPresenceUpdate);
        m_GameRichPresenceJoinRequested =
            Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
        m_MicroTxnAuthorizationResponse =
            Callback<MicroTxnAuthorizationResponse_t>.Create(OnMicroTxnAuthorizationResponse);

        // Each handler answers a request sent by an earlier step, so the chain advances only as
        // responses arrive.
        EventManager.Subscribe<LoginResponse>(ActionTypes.Login, OnLogin);
        EventManager.Subscribe<LobbyData>(ActionTypes.LobbyData, OnLobbyData);
        EventManager.Subscribe<GameDetailsResponse>(ActionTypes.CheckActiveGame, OnCheckActiveGame);
        EventManager.Subscribe<SteamUserInfo>(ActionTypes.SteamUserInfo, OnSteamUserInfoRecieved);
        EventManager.Subscribe<SteamOrderResult>(ActionTypes.CompleteOrder, OnOrderComplete);
    }

    private void SetLoadingText(string text)
    {
        LoadingText.text = text;
    }

     private void OnCheckDemo(int data)
    {
       
    }

    private void OnOrderComplete(SteamOrderResult order)
    {
        // Only an "OK" result updates the stored gem total and notifies local listeners.
        if (order.response.result == "OK")
        {
            CPlayerHelper.Instance.Player.Gem = order.response.totalEmerald;
            EventManager.FireLocal<int>(LocalActionTypes.GemInfo, order.response.totalEmerald);
        }

    }

    private void OnSteamUserInfoRecieved(SteamUserInfo info)
    {
        CPlayerHelper.Instance.Player.Currency = info.response.@params.currency;
       
        // A saved preference wins over the GAME_LANGUAGE default taken from the login response.
        var language = PlayerPrefs.GetString("language");
        if (string.IsNullOrEmpty(language))
        {
            language = _defaultLanguage;
        }
        SetLoadingText("Language loading");
        // The empty callback means the chain continues without waiting for localization to finish.
        LocalizationHelper.Instance.Init(language,()=> { });

        var @params = new Dictionary<string, object>();
        @params.Add("STEAM_ID", CPlayerHelper.Instance.Player.SteamId);
        SetLoadingText("Checking active games");
        WebApi.Instance.Send(Request.Create(ActionTypes.CheckActiveGame, @params, false));

        NextStep();
    }

    private void OnCheckActiveGame(GameDetailsResponse response)
    {
        // GAME_FOUND equal to 1 means a running game to rejoin; a null response takes the lobby
        // path.
        if (response != null && response.GAME_FOUND == 1)
        {
            CPlayerHelper.Instance.Game.SERVER_ADDRESS = response.SERVER_ADDRESS;
            CPlayerHelper.Instance.Game.SERVER_PORT = response.SERVER_PORT;
            CPlayerHelper.Instance.Player.Type = (PlayerType)response.ROLE;


            // A GAME_TYPE other than these three leaves GameType unchanged.
            if (response.GAME_TYPE == "PVP")
            {
                CPlayerHelper.Instance.Game.GameType = GameTypes.PVP;
            }
            else if (response.GAME_TYPE == "PVE")
            {
                CPlayerHelper.Instance.Game.GameType = GameTypes.PVE;
            }
            else if (response.GAME_TYPE == "Tutorial")
            {
                CPlayerHelper.Instance.Game.GameType = GameTypes.Tutorial;
            }
            SetLoadingText("Connecting to active game");
            // The game screen opens after two seconds, while NextStep(true) fills the bar at once.
            DOVirtual.DelayedCall(2f, () => ScreenManager.Instance.Open(Screens.GAME));
            NextStep(true);
        }
        else
        {
            SetLoadingText("Getting lobby info");
            
            var @params = new Dictionary<string, object>();
            @params.Add("SESSION_ID", CPlayerHelper.Instance.Player.SessionId);
            @params.Add("REGION", CPlayerHelper.Instance.Player.Country);
            NextStep();
            WebApi.Instance.Send(Request.Create(ActionTypes.LobbyData, @params, false));
        }
    }

    private void OnLogin(LoginResponse respone)
    {
        var @params = new Dictionary<string, object>();

        CPlayerHelper.Instance.Player.SessionId = respone.SESSION_ID;
        CPlayerHelper.Instance.Player.TeamId = respone.TEAM_ID;
        CPlayerHelper.Instance.Player.Gem = respone.TOTAL_EMERALD;
        CPlayerHelper.Instance.Player.WinCount = respone.WIN_COMPETITIVE_COUNT;
        CPlayerHelper.Instance.Player.IsTutorialPlayed = respone.PLAYED_TUTORIAL == 1;
        CPlayerHelper.Instance.Player.LanguageVersion = respone.LANGUAGE_VERSION;
        CPlayerHelper.Instance.Twitch.ClientId = respone.TWITCH_CLIENT_ID;
        CPlayerHelper.Instance.Twitch.ClientSecret = respone.TWITCH_CLIENT_SECRET;
        // Stored for OnSteamUserInfoRecieved, which runs later and uses it when no language
        // preference is saved.
        _defaultLanguage = respone.GAME_LANGUAGE;

        @params.Add("STEAM_ID", CPlayerHelper.Instance.Player.SteamId);

        SetLoadingText("Getting steam info");
        WebApi.Instance.Send(Request.Create(ActionTypes.SteamUserInfo, @params, false));
        
        NextStep();
    }

    private void OnLobbyData(LobbyData response)
    {
        SetLoadingText("Opening lobby");
        NextStep();
        CPlayerHelper.Instance.Lobby = response;
        // The lobby data is stored before the delayed call opens the lobby screen.
        DOVirtual.DelayedCall(2f, () => ScreenManager.Instance.Open(Screens.LOBBY));
    }

    void Update()
    {
        if (!SteamManager.Initialized || _steamLoaded)
        {
            return;
        }
        _steamLoaded = true;
        // If Start returned early because Steam was not ready, nothing was registered; Start sets
        // all three callbacks together, so checking one is enough before calling it again.
        if (m_GameRichPresenceJoinRequested == null) // Start ran before Steam was up
        {
            Start();
        }



        if (_steamLoaded)
        {
            GetSteamData();
        }
    }

    /// <summary>
    /// NextStep(true) moves to 1; otherwise it moves ProgressStep further.
    /// </summary>
    private void NextStep(bool fill =false)
    {
        // Killing the running tween stops two animations from writing fillAmount; the new one
        // starts from whatever value the bar has reached.
        if (_tween != null)
        {
            DOTween.Kill(_tween);
        }


        // Example: fillAmount 0.4 with ProgressStep 0.2 animates to 0.6 over 0.3 seconds; fill
        // instead targets 1.
        _tween = DOVirtual.Float(ProgressBar.fillAmount, fill? 1f:ProgressBar.fillAmount + ProgressStep, 0.3f, (f) =>
        {
            ProgressBar.fillAmount = f;
        });
    }

    /// <summary>
    /// Must run before Login, which reads these Player fields.
    /// </summary>
    private void GetSteamData()
    {
        CPlayerHelper.Instance.Player.NickName = Friends.Client.PersonaName;
        CPlayerHelper.Instance.Player.SteamId = User.Client.Id.SteamId;
        CPlayerHelper.Instance.Player.Country = Utilities.Client.IpCountry;
        CPlayerHelper.Instance.Player.SteamLanguage = Utilities.Client.SteamUILanguage;
        CPlayerHelper.Instance.Player.GameLanguage = App.Client.CurrentGameLanguage;

        NextStep();
        SetLoadingText("Connecting to server");
        // The login request is sent only from the proxy connection callback.
        WebApi.Instance.ConnectToProxy(()=> Login());
    }

    private void Login()
    {
        var @params = new LoginData
        {
            STEAM_ID = CPlayerHelper.Instance.Player.SteamId,
            TEAM_ID = CPlayerHelper.Instance.Player.TeamId,
            STEAM_NAME = CPlayerHelper.Instance.Player.NickName.UnicodeToUTF8(),
            COUNTRY = CPlayerHelper.Instance.Player.Country,
            STEAM_LANGUAGE = CPlayerHelper.Instance.Player.SteamLanguage,
            GAME_LANGUAGE = CPlayerHelper.Instance.Player.GameLanguage
        };

        SetLoadingText("Logging to server");
        WebApi.Instance.Send(Request.Create(ActionTypes.Login, @params, false));
    }

    private void OnFriendRichPresenceUpdate(FriendRichPresenceUpdate_t pCallback)
    {
        Debug.Log("[" + FriendRichPresenceUpdate_t.k_iCallback + " - FriendRichPresenceUpdate] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_nAppID);
    }

    private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t pCallback)
    {
        LobbyNetworkManager.Instance.ForInvite = true;
        // Removing the "-invite:" prefix from the connect string leaves the team id; ForInvite is
        // set before the client disconnects.
        CPlayerHelper.Instance.Player.TeamId = pCallback.m_rgchConnect.Replace("-invite:", "");
        Debug.Log(pCallback.m_rgchConnect);
        Mirror.NetworkClient.Disconnect();
    }


    private void OnMicroTxnAuthorizationResponse(MicroTxnAuthorizationResponse_t pCallback)
    {
        // Only authorized transactions are completed with the server; the buy-screen-closed event
        // fires either way, carrying m_bAuthorized as an int.
        if (pCallback.m_bAuthorized == 1)
        {
            var @params = new Dictionary<string, object>();
            @params.Add("ORDER_ID", pCallback.m_ulOrderID);
            WebApi.Instance.Send(Request.Create(ActionTypes.CompleteOrder, @params, false));
        }
        EventManager.FireLocal<int>(LocalActionTypes.BuyScreenClosed, Convert.ToInt32(pCallback.m_bAuthorized));
    }
}
