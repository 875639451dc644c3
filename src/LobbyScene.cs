/*
 * Drives the lobby screen on a client: it reacts to local lobby events by showing or hiding each
 * slot's invite button and ready marker, toggles the local player's ready state, and turns button
 * clicks into calls on the local LobbyPlayer. Slots are addressed by LobbyPlayer.Index, which
 * indexes InviteButtons and ReadyImages in parallel. Starting a match gathers the chosen runes and
 * difficulty and hands them to the local lobby object's FindMatch; the later MatchFinding event
 * opens a loading dialog whose cancel action calls back into CancelFindGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HeathenEngineering.SteamworksIntegration.API;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyScene : Singleton<LobbyScene>
{
    public Toggle ToggleButton;
    public List<RectTransform> ReadyImages;
    public List<RectTransform> InviteButtons;

    public TextMeshProUGUI MessageText;
    public bool IsReady;
    public GameTypes SelectedGameType;
    public Button ReadyButton;
    public TextMeshProUGUI WinText;
    public Button PlayButton;
    public Button PrivateGameButton;
    public bool IsMatchmaking;
    private LoadingPrefab _findMatchDialog;

    private void Start()
    {
        // Several handlers index ReadyImages or InviteButtons by slot, so those lists need an
        // entry for every slot index a player can have.
        EventManager.SubscribeLocal<LobbyPlayer>(LocalActionTypes.LobbyPlayerReadyStatus, OnPlayerStatusChanged);
        EventManager.SubscribeLocal<LobbyPlayer>(LocalActionTypes.PlayerJoinToLobby, OnPlayerJoin);
        EventManager.SubscribeLocal<int>(LocalActionTypes.PlayerLeaveFromLobby, OnPlayerLeave);
        EventManager.SubscribeLocal<GameTypes>(LocalActionTypes.MatchFinding, OnMatchFinding);
        EventManager.SubscribeLocal<int>(LocalActionTypes.CancelMatchFinding, OnCancelMatch);
        EventManager.SubscribeLocal<int>(LocalActionTypes.MatchFound, OnMatchFound);
        EventManager.SubscribeLocal<int>(LocalActionTypes.SetRoomCode, OnSetRoomCode);

        // Resets every slot to nobody ready and invitable; join, leave and ready events then
        // adjust single slots.
        foreach (var readyImage in ReadyImages)
        {
            readyImage.gameObject.SetActive(false);
        }

        if(InviteButtons.Count >0)
        {
            foreach (var invitebtn in InviteButtons)
            {
                invitebtn.gameObject.SetActive(true);
            }
        }

        Singleton<LocalizationHelper>.Instance.RefreshScreen();
        Singleton<CShopHelper>.Instance.Init();
        WinText.text = Singleton<CPlayerHelper>.Instance.Player.WinCount.ToString();

        var playerObjects = FindObjectsOfType<PlayerNickNamePanel>();
        foreach (var item in playerObjects)
        {
            item.SetData("");
            item.SetLeader(false);
            item.Hide();
        }
    }

    public void ConnectToTwitch()
    {
        var connector = FindObjectOfType<TwitchConnector>();
        connector.OpenConnectUrl();
    }

    private void OnSetRoomCode(int code)
    {
        // The code value is ignored; the event only retries StartMatch, which still requires a
        // ready player.
        StartMatch();
    }

    private void OnMatchFound(int o)
    {
        Singleton<LoadingHelper>.Instance.HideButton();
    }

    private void OnMatchFinding(GameTypes type)
    {
        Action cancel = () =>
        {
            CancelFindGame();
        };

        SetMatchLoadingText(type,cancel);
    }

    private void OnCancelMatch(int o)
    {
        Singleton<LoadingHelper>.Instance.EndLoad();
    }

    private void OnPlayerJoin(LobbyPlayer player)
    {
        // The null-conditionals cover a missing button object, not an index outside InviteButtons,
        // which still throws.
        InviteButtons[player.Index]?.gameObject?.SetActive(false);
    }

    private void OnPlayerLeave(int index)
    {
        InviteButtons[index].gameObject.SetActive(true);
        ReadyImages[index].gameObject.SetActive(false);
    }

    private void OnPlayerStatusChanged(LobbyPlayer player)
    {
        ReadyImages[player.Index].gameObject.SetActive(player.IsReady);
    }

    public void SetReadyState()
    {
        // Flipping the flag makes each call alternate between ready and not ready; the local lobby
        // object, when present, is told the new state.
        IsReady = !IsReady;
        var localSteamObject = Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject;
        if(localSteamObject!=null)
        {
            localSteamObject.SetReadyStatus(IsReady);
        }

        if (IsReady)
        {
            PlayButton.interactable = true;
            // While ready, the bottom panel's arrows are hidden and Play is enabled; with Tutorial
            // selected the arrows are left untouched in both branches.
            if (SelectedGameType != GameTypes.Tutorial)
            {
                Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.ArrowL.gameObject.SetActive(false);
                Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.ArrowR.gameObject.SetActive(false);
            }
        }
        else
        {
            PlayButton.interactable = false;
            if (SelectedGameType != GameTypes.Tutorial)
            {
                Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.ArrowL.gameObject.SetActive(true);
                Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.ArrowR.gameObject.SetActive(true);
            }
        }

        CheckGameStatus();
    }
    public void SetPlayerRunes()
    {
        var localSteamObject = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        if (localSteamObject != null)
        {
            localSteamObject.SetRunes(Singleton<LobbyUIManager>.Instance._mainMenu.Rune1.Data, Singleton<LobbyUIManager>.Instance._mainMenu.Rune2.Data);
        }
    }

    public void CheckGameStatus()
    {

        // Play is allowed only when, among LobbyPlayers with isClient set, no two share a Type and
        // exactly one is a Commander. For example Commander plus Engineer passes, two Engineers
        // fail on the duplicate, and Armorer plus Engineer fails for lacking a Commander.
        var duplicateTypes = FindObjectsOfType<LobbyPlayer>().Where(x => x.isClient).GroupBy(x => x.Type).Any(g => g.Count() > 1);
        var commanderCount = FindObjectsOfType<LobbyPlayer>().Where(x => x.isClient).Count(x => x.Type == PlayerType.Commander);
        bool isAvailablePlay = true;
        if (duplicateTypes || commanderCount != 1)
        {
            isAvailablePlay = false;
        }

        // The null-conditional skips the update when no LobbyUIManager instance exists.
        Singleton<LobbyUIManager>.Instance?.OnPlayerChanged(isAvailablePlay);
    }

    public void InviteFriend()
    {
        var localSteamObject = Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject;
        // Opens the Steam overlay invite dialog with a connect string that carries this player's
        // TeamId.
        Overlay.Client.ActivateInviteDialog("-invite:" + localSteamObject.TeamId);
    }

    public void SelectPVP()
    {
        SelectGameType(GameTypes.PVP);
    }

    public void SelectPVE()
    {
        SelectGameType(GameTypes.PVE);
    }

    public void SelectTutorial()
    {
        SelectGameType(GameTypes.Tutorial);
    }

    public void SelectGameType(GameTypes type)
    {
        SelectedGameType = type;

        // The type is kept both here, for SetReadyState and StartMatch, and in the shared game
        // settings.
        Singleton<CPlayerHelper>.Instance.Game.GameType = type;
    }

    public void CancelFindGame()
    {
        var localSteamObject = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        localSteamObject.CancelMatch();
    }

    public void SelectEasy()
    {
        // Difficulty is stored as 0, 1 or 2 for easy, regular and hard; StartMatch then reads it
        // back from the game settings.
        Singleton<CPlayerHelper>.Instance.Game.Difficult = 0;
        StartMatch();
    }

    public void SelectRegular()
    {
        Singleton<CPlayerHelper>.Instance.Game.Difficult = 1;
        StartMatch();
    }

    public void SelectHard()
    {
        Singleton<CPlayerHelper>.Instance.Game.Difficult = 2;
        StartMatch();
    }

    public void CreateCodeClick()
    {
        var localSteamObject = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        localSteamObject.CreateRoomCode();
    }

    public void SetCode(int code)
    {
        var localSteamObject = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        localSteamObject.SetRoomCode(code);
    }

    public void StartMatch()
    {
        // Counts every LobbyPlayer in the scene, so any single ready player, not necessarily the
        // local one, lets the match start.
        if (FindObjectsOfType<LobbyPlayer>().Count(x=> x.IsReady) < 1) return;
        SetPlayerRunes();
        // Rune IDs become a JSON array string, for example IDs 4 and 9 give "[4,9]", stored on the
        // player before the search request.
        var selectedRunes = JsonConvert.SerializeObject(Singleton<CRuneHelper>.Instance.SelectedRunes.Select(x => x.ID).ToArray());
        Singleton<CPlayerHelper>.Instance.Player.SelectedRunes = selectedRunes;
        Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject.FindMatch(SelectedGameType, Singleton<CPlayerHelper>.Instance.Game.Difficult);
    }

    public void SetMatchLoadingText(GameTypes type,Action cancel)
    {
        string text = "";
        TMP_FontAsset font = null;
        var lh = Singleton<LocalizationHelper>.Instance;
        if (lh != null)
        {
            string key = "";
            // PVE and Tutorial clear the cancel action, so only PVP and private (by code) searches show a cancel option.
            if (type == GameTypes.PVP || type == GameTypes.Private)
            {
                key = "key_469";
            }
            else if (type == GameTypes.PVE || type == GameTypes.Tutorial)
            {
                key = "key_468";
                cancel = null;
            }
            // For a type matching neither branch the key stays empty and the cancel action is kept
            // as passed.
            var data = lh.GetTranslation(key, FontType.Default);
            text = data.Item1;
            font = data.Item2;

        }

        IsMatchmaking = true;
        // Without a LocalizationHelper the dialog opens with empty text and no font, but the
        // cancel action is still passed on.
        _findMatchDialog = Singleton<LoadingHelper>.Instance.Load(Singleton<LobbyUIManager>.Instance._mainMenu.gameObject, text, font, 0.6f, cancel);

    }

}
