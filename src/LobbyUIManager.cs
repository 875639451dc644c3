/*
 * Drives the lobby's menu screens: it wires buttons to windows, routes Escape presses to the right
 * window and forwards UI button callbacks to the main menu, market, private-game panel, settings
 * and lobby scene. Start builds the initial state (button listeners, main menu panels, quality and
 * frame rate, selectable helpers, input device) and sets BaseWindow before CurrentWindow starts
 * from it. Update then handles Escape each frame and keeps the ready button pressed while the
 * player is ready. Rune slots on the main menu are filled either from a JSON preset saved in
 * PlayerPrefs or from the rune helper's current selection.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LobbyUIManager : Singleton<LobbyUIManager>
{
    [SerializeField]
    private bool _isDemo = true;
    
    [SerializeField]
    private MatchPanel _matchPanel;

    [SerializeField]
    public PrivateGamePanel PrivateGamePanel;

    [SerializeField]
    private MarketWindow _marketWindow;
    
    [SerializeField]
    public MainMenu _mainMenu;

    [SerializeField]
    public PartyPanel PartyPanel;

    [SerializeField]
    public SettingsWindow _settingsWindow;

    [SerializeField]
    private UIWindow _exitPanel;

    [SerializeField]
    private RuneWindow _runeWindow;

    /// <summary>
    /// All button and window link
    /// </summary>
    [SerializeField]
    public List<LobbyButton> _displayButtons;

    [SerializeField]
    public DifficultyPanel _difficultyPanel;

    private LobbyScene _lobbyScene = null;

    /// <summary>
    /// The window Escape acts on; when null, Escape and GetCurrentWindow treat BaseWindow as
    /// current.
    /// </summary>
    public UIWindow CurrentWindow;

    /// <summary>
    /// Set to the main menu in Start; Escape on this window opens settings instead of hiding
    /// anything.
    /// </summary>
    public UIWindow BaseWindow;

    [SerializeField]
    private Button _readyButton = null;

    private void Start()
    {
        // Runs first so the listed buttons open their windows before any other setup.
        MapDisplayButtons();
        _mainMenu?.AddGameOptions();

        _mainMenu.HideChildren();
        _mainMenu._bottomPanel?.Display();
        _mainMenu._topPanel?.Display();

        _lobbyScene = Singleton<LobbyScene>.Instance;

        DemoChecks(_isDemo);

        // The saved "Quality" level (default 1) both sets the quality level and picks the frame
        // cap by index: 0 gives 60, 1 gives 144, 2 gives 360.
        List<int> targetFrameRates = new List<int>();

        targetFrameRates.Add(60);
        targetFrameRates.Add(144);
        targetFrameRates.Add(360);

        QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("Quality", 1));
        Application.targetFrameRate = targetFrameRates[PlayerPrefs.GetInt("Quality", 1)];

        // Gives selectables a UISelectable before the ready-button code in Update and OnReady
        // looks one up with GetComponent.
        AddMissingSelectables();

        BaseWindow = _mainMenu;

        Singleton<InputDeviceManager>.Instance?.Init();
        _mainMenu.SetDevice();

        CurrentWindow = BaseWindow;
    }

    /// <summary>
    /// Adds UISelectable only to Selectable objects that lack one, so a second call adds no
    /// duplicates; FindObjectsOfType returns only active objects, so inactive ones are left alone.
    /// </summary>
    private void AddMissingSelectables()
    {
        FindObjectsOfType<Selectable>().ToList().Where(x => x.GetComponent<UISelectable>() == null).ToList().
                                                                                                    ForEach(x =>
                                                                                                            {
                                                                                                                x.gameObject.AddComponent<UISelectable>();
                                                                                                            });
    }

    private void Update()
    {
        // The branches are checked in order and at most one runs, so the first match wins.
        if (Input.GetButtonDown("Escape"))
        {
            // No window changes while matchmaking is in progress.
            if (_lobbyScene.IsMatchmaking)
            {
                return;
            }
            else if (Singleton<InputDeviceManager>.Instance == null || Singleton<InputDeviceManager>.Instance != null && Singleton<InputDeviceManager>.Instance._isGamepadConnected && !Singleton<InputDeviceManager>.Instance.IsInit)
            {
                return;
            }
            else if (CurrentWindow != null && CurrentWindow.GetComponent<MainMenu>() == null
                                           && CurrentWindow.GetComponent<TopPanel>() == null
                                           && CurrentWindow.GetComponent<BottomPanel>() == null
                                           && CurrentWindow.GetComponentInParent<PrivateGamePanel>() == null
                                           && CurrentWindow.GetComponentInParent<MarketWindow>() == null
                                           && CurrentWindow.GetComponentInParent<MarketPanel>() == null
                                           )
            {
                CurrentWindow.Hide();
            }
            else if (CurrentWindow != null && CurrentWindow.GetComponentInParent<PrivateGamePanel>() != null)
            {
                PrivateGamePanel.Hide();
            }
            else if (CurrentWindow != null && CurrentWindow.GetComponentInParent<MarketWindow>() != null)
            {
                // Leaving the market also redisplays the main menu's top and bottom panels, which
                // OnDisplayMarketWindow hid.
                _marketWindow.Hide();
                ShowMainMenu();
            }
            else if (CurrentWindow != null && CurrentWindow.GetComponentInParent<MarketPanel>() != null)
            {
                _marketWindow.HideMarketPanel();
            }
            else if (CurrentWindow == null || CurrentWindow == BaseWindow)
            {
                _settingsWindow?.Display();
            }
        }

        // Runs every frame, whether or not Escape was pressed.
        CheckReadySelection();
    }

    public void ShowMainMenu()
    {
        _mainMenu._topPanel?.Display();
        _mainMenu._bottomPanel?.Display();
    }

    /// <summary>
    /// While the lobby scene reports ready, the ready button's UISelectable is pressed every frame
    /// so it keeps showing as selected; OnReady deselects it once the state is no longer ready.
    /// </summary>
    public void CheckReadySelection()
    {
        if (_readyButton != null && _lobbyScene != null && _lobbyScene.IsReady)
        {
            _readyButton.GetComponent<UISelectable>()?.Press();
        }
    }

    /// <summary>
    /// The preset key is "rune_" plus the lower-cased enum name of the type. The current rune
    /// selection is cleared first; stored rune IDs are looked up in the helper's rune list, and a
    /// slot whose ID is not found is cleaned rather than left as it was. A missing or empty preset
    /// cleans both slots.
    /// </summary>
    public void LoadPreset(PlayerType type)
    {
        CRuneHelper.Clear();
        string jsonData = PlayerPrefs.GetString("rune_" + type.ToString().ToLower());

        if (!string.IsNullOrEmpty(jsonData))
        {
            PlayerRuneData runeData = JsonConvert.DeserializeObject<PlayerRuneData>(jsonData);
            RuneData rune1 = Singleton<CRuneHelper>.Instance.Runes.FirstOrDefault(x => x.ID == runeData.Rune1);

            if (rune1 != null)
            {
                _mainMenu.Rune1.SetData(rune1, null);
                _mainMenu.Rune1.SetImage(true);
            }
            else
            {
                _mainMenu.Rune1.Clean();
            }

            RuneData rune2 = Singleton<CRuneHelper>.Instance.Runes.FirstOrDefault(x => x.ID == runeData.Rune2);

            if (rune2 != null)
            {
                _mainMenu.Rune2.SetData(rune2, null);
                _mainMenu.Rune2.SetImage(true);
            }
            else
            {
                _mainMenu.Rune2.Clean();
            }
        }
        else
        {
            _mainMenu.Rune1.Clean();
            _mainMenu.Rune2.Clean();
        }
    }

    /// <summary>
    /// Never returns null while BaseWindow is set, because a null CurrentWindow falls back to it.
    /// </summary>
    public UIWindow GetCurrentWindow()
    {
        if (CurrentWindow == null)
        {
            return BaseWindow;
        }

        return CurrentWindow;
    }

    /// <summary>
    /// The click sound on the main menu plays even when no rune window is assigned.
    /// </summary>
    public void ShowRuneWindow()
    {
        if (_runeWindow != null)
        {
            _settingsWindow?.Hide();
            _mainMenu._bottomPanel.Hide();
            _mainMenu._topPanel.Hide();
            _runeWindow.Display();
        }

        _mainMenu?.OnClick();
    }

    /// <summary>
    /// Runs only when the private-game panel has a code text; OnPlay still returns early if the
    /// player is not ready, but Battle and the click are called anyway.
    /// </summary>
    public void OnBattle()
    {
        if (this.PrivateGamePanel?.codeText != null)
        {
            OnPlay();
            this.PrivateGamePanel?.Battle();
            this.PrivateGamePanel.OnClick();
        }
    }

    /// <summary>
    /// A player who is not ready only hears the back sound. For PvE games the difficulty panel
    /// opens instead of a match, so the match is started from there; other game types start the
    /// match at once.
    /// </summary>
    public void OnPlay()
    {
        if (!_lobbyScene.IsReady)
        {
            _mainMenu?.OnClickBack();

            return;
        }

        _mainMenu?.OnClick();

        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.PVE)
        {
            _difficultyPanel?.Display();
            return;
        }

        _lobbyScene?.StartMatch();
    }

    public void OnCancelPlay()
    {
        _mainMenu?.OnClick();
        _matchPanel?.Hide();
    }

    public void OnQuitGame()
    {
        _mainMenu?.OnClick();
        _exitPanel?.Display();
    }

    public void OnQuitYes()
    {
        _mainMenu?.OnClick();
        Application.Quit();
    }
    public void OnQuitNo()
    {
        _exitPanel?.OnClickBack();
        _exitPanel?.Hide();
    }

    public void OnClickSettingsItem(SettingsItem item)
    {
        _settingsWindow?.OnClick();
        _settingsWindow?.OnClickItem(item);
    }

    public void OnChangeCharacter(bool isRight)
    {
        _mainMenu._bottomPanel?.OnClick();
        _mainMenu._bottomPanel?.ChangeCharacter(isRight);
    }

    public void OnChangeTheme(bool isRight)
    {
        _mainMenu._bottomPanel?.OnClick();
        _mainMenu._bottomPanel?.ChangeTheme(isRight);
    }

    public void OnGenerateGameCode()
    {
        this.PrivateGamePanel?.OnClick();
        Singleton<LobbyScene>.Instance.CreateCodeClick();
    }

    /// <summary>
    /// Does nothing while ForTwitchCheck is set. Otherwise the Twitch toggle in general settings
    /// decides: when on, the lobby scene connects; when off, the stored access and refresh tokens
    /// are removed from PlayerPrefs.
    /// </summary>
    public void OnConnectTwitch()
    {
        if (ForTwitchCheck)
        {
            return;
        }

        _settingsWindow?.OnClick();

        if (Singleton<LobbyUIManager>.Instance._settingsWindow.GeneralSettings._twitchToggle.isOn)
        {
            Singleton<LobbyScene>.Instance.ConnectToTwitch();
        }
        else
        {
            PlayerPrefs.DeleteKey("access_token");
            PlayerPrefs.DeleteKey("refresh_token");
        }
    }

    public void OnCloseWindow(UIWindow window)
    {
        window.OnClickBack();
        window.Hide();
    }

    /// <summary>
    /// Acts only when the button has no persistent (inspector-set) onClick listeners; listeners
    /// added at runtime by MapDisplayButtons are not counted by GetPersistentEventCount.
    /// </summary>
    public void OnDisplayWindow(Button button)
    {
        LobbyButton windowButton = _displayButtons.FirstOrDefault(x => x.Button == button);

        if (windowButton != null && windowButton.Window != null && windowButton.Button.onClick.GetPersistentEventCount() == 0)
        {
            windowButton.Window?.OnClick();
            windowButton.Window?.Display();
        }
    }

    private void MapDisplayButtons()
    {
        foreach (LobbyButton button in _displayButtons)
        {
            if (button != null && button.Button != null && button.Window != null)
            {
                button.Button.onClick.AddListener(button.Window.Display);
                button.Button.onClick.AddListener(button.Window.OnClick);
            }
        }
    }

    /// <summary>
    /// The int comes from a UI event and is cast straight to GameTypes. Every player hears the
    /// click, but only the party leader changes the mode.
    /// </summary>
    public void OnSelectGameMode(int type)
    {
        _mainMenu?.OnClick();

        if (!Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject.IsLeader)
            return;

        Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject.SetGameMode((GameTypes)type);

        _mainMenu?.SelectGameMode((GameTypes)type);
    }

    /// <summary>
    /// The main menu's private-game selection runs for every player; only the leader sets the
    /// Private mode and opens the panel.
    /// </summary>
    public void OnSelectPrivateGame()
    {
        _mainMenu.SelectPrivateGame();

        if (!Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject.IsLeader)
            return;

        Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject.SetGameMode(GameTypes.Private);

        this.PrivateGamePanel?.Display();
    }

    public void OnGeneralClickSound()
    {
        _mainMenu.OnClick();
    }

    public void OnGeneralClickBackSound()
    {
        _mainMenu.OnClickBack();
    }

    /// <summary>
    /// Windows are matched by GameObject name. Going to the main sub-window plays the back sound,
    /// any other plays the click, and the create sub-window also generates a new game code.
    /// </summary>
    public void OnShowPrivateGamePanel(UIWindow window)
    {
        if (this.PrivateGamePanel == null) return;

        this.PrivateGamePanel.ShowSubMenu(window);

        if (window.name == this.PrivateGamePanel._mainWindow.name)
        {
            this.PrivateGamePanel.OnClickBack();
        }
        else
        {
            this.PrivateGamePanel.OnClick();

            if (window.name == this.PrivateGamePanel._createWindow.name)
            {
                OnGenerateGameCode();
            }
        }
    }

    /// <summary>
    /// After the lobby scene updates the ready state, a player who is no longer ready has the ready
    /// button deselected so CheckReadySelection stops holding it pressed.
    /// </summary>
    public void OnReady()
    {
        _mainMenu.OnClick();

        _lobbyScene?.SetReadyState();

        if (!_lobbyScene.IsReady)
        {
            _readyButton.GetComponent<UISelectable>()?.Deselect();
        }
    }

    public void SetReady(Button button)
    {
    }
   
    /// <summary>
    /// Slots follow the order of the selection list: with one selected rune, Rune1 shows it and
    /// Rune2 is cleaned; with none, both are cleaned.
    /// </summary>
    public void SetRunes()
    {
        if (Singleton<CRuneHelper>.Instance.SelectedRunes.Count > 0)
        {
            _mainMenu.Rune1.SetData(Singleton<CRuneHelper>.Instance.SelectedRunes[0], null);
            _mainMenu.Rune1.SetImage(true);
        }
        else
        {
            _mainMenu.Rune1.Clean();
        }

        if (Singleton<CRuneHelper>.Instance.SelectedRunes.Count > 1)
        {
            _mainMenu.Rune2.SetData(Singleton<CRuneHelper>.Instance.SelectedRunes[1], null);
            _mainMenu.Rune2.SetImage(true);
        }
        else
        {
            _mainMenu.Rune2.Clean();
        }
    }

    public void OnHideRuneWindow()
    {
        _mainMenu?._bottomPanel?.Display();
        _mainMenu?._topPanel?.Display();
    }

    public void OnInvite()
    {
        _lobbyScene?.InviteFriend();
    }

    /// <summary>
    /// Hides the main menu's top and bottom panels while the market is open; Escape from the market
    /// window brings them back through ShowMainMenu.
    /// </summary>
    public void OnDisplayMarketWindow()
    {
        _marketWindow?.Display();
        _mainMenu._topPanel?.Hide();
        _mainMenu._bottomPanel?.Hide();
    }

    public void OnExitMarketPanel()
    {
        _mainMenu?.OnClickBack();
        _marketWindow?.HideMarketPanel();
    }

    public void OnNextCostume()
    {
        _marketWindow?.GetNextCostume();
    }

    public void OnPreviousCostume()
    {
        _marketWindow?.GetPreviousCostume();
    }

    public void OnSelectDifficulty(Button button)
    {
        _difficultyPanel?.OnSelectDifficulty(button);
    }

    public void DemoChecks(bool isDemo)
    {
    }

    public void OnPlayerChanged(bool isCommanderPresent)
    {
        _mainMenu?.ChangePlayableState(isCommanderPresent);
    }

    /// <summary>
    /// A disabled button's child text is drawn at half opacity and restored to full when enabled; a
    /// null button is ignored.
    /// </summary>
    public void EnableButton(Button button, bool isEnable)
    {
        if (button == null) return;

        button.interactable = isEnable;

        TextMeshProUGUI text = button.GetComponentInChildren<TextMeshProUGUI>();

        if (text != null)
        {
            text.alpha = isEnable ? 1f : 0.5f;
        }
    }

    /// <summary>
    /// The click sound plays even when the link is blank and nothing is opened.
    /// </summary>
    public void OpenURL(string link)
    {
        _mainMenu?.OnClick();

        if (string.IsNullOrWhiteSpace(link))
        {
            return;
        }

        Application.OpenURL(link);
    }

    /// <summary>
    /// Asks the input device manager to reselect only while a gamepad is connected.
    /// </summary>
    public void ControllerReselect()
    {
        if (Singleton<InputDeviceManager>.Instance != null && Singleton<InputDeviceManager>.Instance._isGamepadConnected)
        {
            Singleton<InputDeviceManager>.Instance.Reselect();
        }
    }

    /// <summary>
    /// When true, OnConnectTwitch returns at once without touching the toggle or tokens.
    /// </summary>
    public bool ForTwitchCheck;

    public bool IsChoosingMode;

    public void ChooseGameMode(bool isNext)
    {
        _mainMenu?.SelectNextButton(isNext);
    }
}
