using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game scene's HUD: castle health, coins, cooldowns, the surrender vote, decision gates,
/// the opponent list, the minion panels and the Commander's buy menu. It also tracks the current window for pad navigation
/// and opens the settings with Escape, as LobbyUIManager does in the lobby.
/// </summary>
public class UIManager : Singleton<UIManager>
{
    public InGameUI MainPanel;
    public RightPanel RightPanel;
    public GameObject DesicionGatesPanel;
    public LocalMinionIndicatorPanel LocalIndicatorPanel;
    public MinionProgressPanel MinionProgressPanel;
    public Transform PersistentPanel;
    public Button SurrenderButton;
    public GameObject DebugPanel;
    public NetworkPingDisplay PingPanel;
    public StatHelper StatPanel;
    public TextMeshProUGUI coolDownText;

    public UIWindow CurrentWindow;

    public bool isBuying;
    public bool isSettingsDisplayed;
    public bool IndicatorOn;
    public bool VoteIsActive;

    [SerializeField] private SettingsWindow _settingsWindow;
    [SerializeField] private SurrenderPanel _surrenderPanel;
    [SerializeField] private LoadingPanel _loadingPanel;
    [SerializeField] private GameObject _buyMenu;
    /// <summary>
    /// Health bar and text of each castle, indexed by team.
    /// </summary>
    [SerializeField] private List<Image> _castleHealthBars = new List<Image>();
    [SerializeField] private List<TextMeshProUGUI> _castleHealthTexts = new List<TextMeshProUGUI>();
    [SerializeField] private TextMeshProUGUI _coinText;
    [SerializeField] private TextMeshProUGUI _surrenderCooldownText;
    [SerializeField] private TextMeshProUGUI _opponentsText;

    private readonly Dictionary<int, int> _castleMaxHealth = new Dictionary<int, int>();

    private void Update()
    {
        if (Input.GetButtonDown("Escape") && _settingsWindow != null)
        {
            if (!isSettingsDisplayed)
            {
                _settingsWindow.Display();
                isSettingsDisplayed = true;
            }
            else
            {
                _settingsWindow.Minimize();
            }
        }

        // The loading screen stays until the local player's game reports loaded.
        if (_loadingPanel != null && _loadingPanel.gameObject.activeSelf && Singleton<CPlayerHelper>.Instance != null && CPlayerHelper.GameIsLoadad())
        {
            _loadingPanel.Hide();
        }
    }

    public UIWindow GetCurrentWindow()
    {
        return CurrentWindow;
    }

    /// <summary>
    /// Disabled buttons have their label dimmed to half alpha.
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

    public void SetCastleHealth(int team, int max, int current)
    {
        _castleMaxHealth[team] = max;
        ShowCastleHealth(team, current);
    }

    /// <summary>
    /// Uses the maximum last given to SetCastleHealth for that team.
    /// </summary>
    public void SetHealth(float health, int team)
    {
        ShowCastleHealth(team, Mathf.RoundToInt(health));
    }

    public void SetCoin(int coin)
    {
        if (_coinText != null)
        {
            _coinText.text = coin.ToString();
        }
    }

    /// <summary>
    /// Seconds left before the team may start the match, shown in the centre until it ends.
    /// </summary>
    public void SetIntroCooldown(int time)
    {
        if (coolDownText == null) return;

        coolDownText.gameObject.SetActive(time > 0);
        coolDownText.text = time.ToString();
    }

    /// <summary>
    /// Seconds left before the team may start another surrender vote.
    /// </summary>
    public void SetCooldown(float timeLeft)
    {
        if (_surrenderCooldownText == null) return;

        _surrenderCooldownText.gameObject.SetActive(timeLeft > 0f);
        _surrenderCooldownText.text = Mathf.CeilToInt(timeLeft).ToString();
    }

    public void OpenSurrenderVote(SurrenderData data)
    {
        VoteIsActive = true;

        if (_surrenderPanel == null) return;

        _surrenderPanel.Display();
        _surrenderPanel.Init(data);
    }

    public void UpdateSurrenderPanel(SurrenderData data)
    {
        _surrenderPanel?.UpdateData(data);
    }

    public void SetSurrenderTimeLeft(float left, float full)
    {
        _surrenderPanel?.SetTimer(left, full);
    }

    public void CloseSurrenderVote()
    {
        VoteIsActive = false;
        _surrenderPanel?.Hide();
    }

    public void ShowDesicionGatesPanel(List<DesicionGate> gates)
    {
        if (DesicionGatesPanel == null || gates == null || gates.Count == 0) return;

        DesicionGatesPanel.SetActive(true);
        foreach (var card in DesicionGatesPanel.GetComponentsInChildren<DesicionGatePanel>(true))
        {
            card.SetGate(gates[card.Option]);
        }

        DesicionGatesPanel.GetComponent<DesicionGatePanelUi>()?.RefreshContent();
    }

    /// <summary>
    /// The surrender button: asks the server to start the team's surrender vote.
    /// </summary>
    public void OnSurrender()
    {
        CPlayerHelper.Instance.Player.PlayerServerObject.SendRequest(RequestType.SurrenderAttempt, null, null, null);
    }

    /// <summary>
    /// The Commander's buy menu: while it is open the commander stands still (CharacterControl).
    /// </summary>
    public void OpenBuyMenu()
    {
        isBuying = true;
        _buyMenu.SetActive(true);
    }

    /// <summary>
    /// An item's button in the buy menu: the menu closes and the local player buys the item, to
    /// carry it to its place.
    /// </summary>
    public void BuyItem(XItemTypes type)
    {
        CloseBuyMenu();
        Singleton<InputHelper>.Instance.CharacterControl.CH.RequestBuyItem(type);
    }

    /// <summary>
    /// Closes the buy menu; a decision gate also interrupts buying. The commander can move again.
    /// </summary>
    public void CloseBuyMenu()
    {
        isBuying = false;
        _buyMenu.SetActive(false);
    }

    /// <summary>
    /// Holding the indicator key shows the info panels over every castle object.
    /// </summary>
    public void SwitchIndicatorPanel(bool isOn)
    {
        var panel = Singleton<SettingsHelper>.Instance?.IndicatorPanel;
        if (panel != null)
        {
            panel.SetActive(isOn);
        }
    }

    /// <summary>
    /// Removes the floating indicator that follows the given castle object.
    /// </summary>
    public void DestroyPersistentPanel(CastleObject co)
    {
        foreach (var indicator in FindObjectsOfType<PersistentIndicator>().Where(x => x.owner == co))
        {
            Destroy(indicator.gameObject);
        }
    }

    /// <summary>
    /// Closes the open settings page and goes back to the settings list.
    /// </summary>
    public void ReturnToSettings()
    {
        if (_settingsWindow == null) return;

        _settingsWindow.RemoveClickFromAll();
        _settingsWindow._inGameSettingsButtons?.SetActive(true);
        CurrentWindow = _settingsWindow;
    }

    public void ShowGameLoadingPanel()
    {
        _loadingPanel?.Display();
    }

    /// <summary>
    /// Lists the players of the team the local team plays against.
    /// </summary>
    public void UpdateOpponents(List<CastlePlayer> opponents, int team)
    {
        if (_opponentsText == null) return;

        _opponentsText.text = string.Join("\n", opponents.Select(x => x.NickName + " (" + x.Type + ")"));
    }

    private void ShowCastleHealth(int team, int current)
    {
        int max;
        _castleMaxHealth.TryGetValue(team, out max);

        if (team >= 0 && team < _castleHealthBars.Count && _castleHealthBars[team] != null)
        {
            _castleHealthBars[team].fillAmount = max > 0 ? Mathf.Clamp01((float)current / max) : 0f;
        }

        if (team >= 0 && team < _castleHealthTexts.Count && _castleHealthTexts[team] != null)
        {
            _castleHealthTexts[team].text = current + "/" + max;
        }
    }
}
