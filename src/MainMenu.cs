using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's main window. It owns the top and bottom panels and the two rune slots, and the
/// game-mode buttons (one per GameTypes value, in enum order: PVP, PVE, Tutorial, Private): the
/// selected mode's button is shown pressed, and a pad can step through the modes.
/// </summary>
public class MainMenu : UIWindow
{
    public BottomPanel _bottomPanel;
    public TopPanel _topPanel;
    public CRune Rune1;
    public CRune Rune2;
    public Button _tutorialButton;

    [SerializeField] private List<Button> _gameModeButtons = new List<Button>();
    /// <summary>
    /// Hints shown only while a gamepad is connected (the mode-switch shoulder buttons).
    /// </summary>
    [SerializeField] private List<GameObject> _gamepadHints = new List<GameObject>();

    private GameTypes _selectedMode = GameTypes.PVP;
    private string _modeSubscription;

    /// <summary>
    /// Wires each mode button to the lobby UI and follows mode changes made by the party leader.
    /// </summary>
    public void AddGameOptions()
    {
        for (int i = 0; i < _gameModeButtons.Count; i++)
        {
            var type = (GameTypes)i;
            var button = _gameModeButtons[i];
            if (button == null) continue;

            if (type == GameTypes.Private)
            {
                button.onClick.AddListener(() => Singleton<LobbyUIManager>.Instance.OnSelectPrivateGame());
            }
            else
            {
                button.onClick.AddListener(() => Singleton<LobbyUIManager>.Instance.OnSelectGameMode((int)type));
            }
        }

        _modeSubscription = EventManager.SubscribeLocal<GameTypes>(LocalActionTypes.GameModeChanged, SelectGameMode);
        SelectGameMode(_selectedMode);
    }

    private void OnDestroy()
    {
        if (_modeSubscription != null && EventManager.Instance != null)
        {
            EventManager.UnSubscribeLocal(_modeSubscription);
        }

        if (Singleton<InputDeviceManager>.Instance != null)
        {
            Singleton<InputDeviceManager>.Instance.OnDeviceChange -= SetDevice;
        }
    }

    public void SelectGameMode(GameTypes type)
    {
        _selectedMode = type;
        Singleton<LobbyScene>.Instance?.SelectGameType(type);

        for (int i = 0; i < _gameModeButtons.Count; i++)
        {
            var button = _gameModeButtons[i];
            if (button == null || button.image == null) continue;

            button.image.color = i == (int)type ? button.colors.pressedColor : button.colors.normalColor;
        }
    }

    public void SelectPrivateGame()
    {
        SelectGameMode(GameTypes.Private);
    }

    /// <summary>
    /// Steps to the next (or previous) mode whose button can be used and clicks it.
    /// </summary>
    public void SelectNextButton(bool isNext)
    {
        int count = _gameModeButtons.Count;
        for (int step = 1; step < count; step++)
        {
            var button = _gameModeButtons[Mod((int)_selectedMode + (isNext ? step : -step), count)];
            if (button != null && button.interactable && button.gameObject.activeInHierarchy)
            {
                button.onClick.Invoke();
                return;
            }
        }
    }

    /// <summary>
    /// The party can only get ready when its roles allow a match.
    /// </summary>
    public void ChangePlayableState(bool isPlayable)
    {
        Singleton<LobbyUIManager>.Instance?.EnableButton(Singleton<LobbyScene>.Instance?.ReadyButton, isPlayable);
    }

    /// <summary>
    /// Hides every window inside the main menu; the caller then shows the ones it wants.
    /// </summary>
    public void HideChildren()
    {
        foreach (var window in GetComponentsInChildren<UIWindow>(true).Where(x => x != this))
        {
            window.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the gamepad hints for the connected device, and again whenever the device changes.
    /// </summary>
    public void SetDevice()
    {
        var devices = Singleton<InputDeviceManager>.Instance;
        if (devices != null)
        {
            devices.OnDeviceChange -= SetDevice;
            devices.OnDeviceChange += SetDevice;
        }

        bool isGamepad = devices != null && devices._isGamepadConnected;
        foreach (var hint in _gamepadHints.Where(x => x != null))
        {
            hint.SetActive(isGamepad);
        }
    }
}
