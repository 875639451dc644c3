/*
 * Lets the player choose runes for their current character and keeps that choice per character in
 * PlayerPrefs. OnEnable shows only the character's own panel and the special panel, then
 * LoadPreset clears the selection and reselects the saved runes through OnSelect.
 * DisplaySelectedRune fills the two slot views and locks panels as picks come in. ClosePanel
 * writes the picks as JSON and tells the lobby to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class RuneWindow : UIWindow
{
    [SerializeField] private GameObject _bottomPanel;
    [SerializeField] private List<RunePanel> _runePanels;
    [SerializeField] private RunePanel _specialPanel;
    public CRune SelectedRune1;
    public CRune SelectedRune2;
    public TextMeshProUGUI PlayerText;
    public Tooltip ToolTip;
    public Vector2 TooltipOffset;

    /// <summary>
    /// Gives the localization key for PlayerText. Invalid has no entry, and OnEnable returns before
    /// it looks one up.
    /// </summary>
    private readonly Dictionary<PlayerType, string> playerTypeKeys = new Dictionary<PlayerType, string>
    {
        { PlayerType.Commander, "key_179" },
        { PlayerType.Engineer, "key_180" },
        { PlayerType.Blacksmith, "key_181" },
        { PlayerType.Armorer, "key_182" }
    };

    private void Start()
    {
        // An index past the sibling count moves the tooltip to the end of its parent's children,
        // so it draws above them.
        ToolTip.transform.SetSiblingIndex(99999999);
    }

    public override void OnDisable()
    {
        Singleton<LobbyUIManager>.Instance?.OnHideRuneWindow(); 
        base.OnDisable();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        ToolTip.gameObject.SetActive(false);
        var player = Singleton<CPlayerHelper>.Instance.Player.Type;
        // With no valid player type, the panels keep their previous state and no preset is loaded.
        if (player == PlayerType.Invalid)
            return;
        PlayerText.GetComponent<LocalizationContainer>().Key = playerTypeKeys[player];
        Singleton<LocalizationHelper>.Instance.RefreshObject(PlayerText.GetComponent<LocalizationContainer>());
        // All character panels are disabled first, so only the one whose category has the player
        // type's name ends up enabled. EnableAll also builds the runes on first use.
        _runePanels.ForEach(x => x.DisableAll());
        _runePanels.FirstOrDefault(x => x.PanelType == this.GetType(player)).EnableAll();
        _specialPanel.EnableAll();
        
        // LoadPreset runs last because FindObjectsOfType can only find runes that the EnableAll
        // calls have already created and activated.
        LoadPreset();
    }

    private RuneCategory GetType(PlayerType playerType)
    {
        // Maps by name, so PlayerType.Engineer becomes RuneCategory.Engineer. Enum.Parse throws if
        // no category has that name.
        return (RuneCategory)Enum.Parse(typeof(RuneCategory), playerType.ToString());
    }

    public void CleanSelection()
    {
        OnClick();
        var bottoms = transform.GetComponentsInChildren<CRune>().Where(x => !x.IsBottom);
        var playerType = Singleton<CPlayerHelper>.Instance.Player.Type.ToString().ToLower();
        // Only runes of the current character (compared against its lowercase type name) and
        // Special runes are reset. Other characters' runes keep their state.
        foreach (var rune in bottoms.Where(x => x.Data.PLAYER_TYPE.StringCompare(playerType) || x.Type == RuneCategory.Special).ToList())
        {
            rune.Selected = false;
            // Line breaks are stripped from TYPE so the resource path resolves to a single sprite
            // name.
            var runeImage = Resources.Load<Sprite>("2D/Runes/" + rune.Data.PLAYER_TYPE.Clean() + "/" + rune.Data.TYPE.Clean().Replace("\n", "").Replace("\r", ""));
            rune.GetComponent<Button>().interactable = true;
            rune.GetComponent<Image>().sprite = runeImage;
            rune.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        }

        SelectedRune1.Clean();
        SelectedRune2.Clean();
        CRuneHelper.Clear();
    }

    // Save selected character and rune to player prefs
    public void ClosePanel()
    {
        OnClickBack();
        var playerType = Singleton<CPlayerHelper>.Instance.Player.Type;
        // A missing pick is stored as -1. With one rune chosen, Rune1 holds its ID and Rune2 is
        // -1.
        var data = new PlayerRuneData
        {
            Type = playerType,
            Rune1 = Singleton<CRuneHelper>.Instance.SelectedRunes.Count > 0 ? Singleton<CRuneHelper>.Instance.SelectedRunes[0].ID : -1,
            Rune2 = Singleton<CRuneHelper>.Instance.SelectedRunes.Count > 1 ? Singleton<CRuneHelper>.Instance.SelectedRunes[1].ID : -1
        };
        var json = JsonConvert.SerializeObject(data);
        // The key is the lowercase type, for example "rune_engineer". LoadPreset reads the same
        // key.
        PlayerPrefs.SetString("rune_"+playerType.ToString().ToLower(), json);
        Hide();
        Singleton<LobbyUIManager>.Instance.SetRunes();
        Singleton<LobbyUIManager>.Instance.OnHideRuneWindow();
        Singleton<LobbyScene>.Instance.SetPlayerRunes();
    }

    public void LoadPreset()
    {
        // Clearing before reading keeps the previous character's picks from carrying over when the
        // preset is empty or absent.
        CRuneHelper.Clear();
        SelectedRune1.Clean();
        SelectedRune2.Clean();
        var playerType = Singleton<CPlayerHelper>.Instance.Player.Type;
        var json = PlayerPrefs.GetString("rune_" + playerType.ToString().ToLower());
        if (string.IsNullOrEmpty(json))
            return;
        var data = JsonConvert.DeserializeObject<PlayerRuneData>(json);
        // If no rune has the saved ID, FirstOrDefault returns null and ?. skips it. Rune1 is
        // selected before rune2 so they land in the same order they were saved.
        var rune1 = FindObjectsOfType<CRune>().FirstOrDefault(x => x.Data != null && x.Data.ID == data.Rune1);
        rune1?.OnSelect();
        var rune2 = FindObjectsOfType<CRune>().FirstOrDefault(x => x.Data != null && x.Data.ID == data.Rune2);
        rune2?.OnSelect();
    }

    public void DisplaySelectedRune(int slot, RuneData data, RunePanel panel)
    {
        // Slot 1 locks the rest of its panel only for a Special pick. Slot 2 locks the unselected
        // runes of both its own panel and the special panel. Any other slot value does nothing.
        if (slot == 1)
        {
            SelectedRune1.SetData(data, panel);
            SelectedRune1.SetImage(true);
            if (panel.PanelType == RuneCategory.Special)
                panel.DisableOtherRunes();
        } else if (slot == 2)
        {
            SelectedRune2.SetData(data, panel);
            SelectedRune2.SetImage(true);
            panel.DisableOtherRunes();
            _specialPanel.DisableOtherRunes();
        }
    }

    /// <summary>
    /// The count always joins the character panel with the special panel, whichever one is passed.
    /// One Engineer pick plus one Special pick gives 2.
    /// </summary>
    public int GetTotalSelectedCount(RunePanel panel)
    {
        var count = 0;
        if (panel.PanelType == RuneCategory.Special)
        {
            var playerType = Singleton<CPlayerHelper>.Instance.Player.Type.ToString().ToLower();
            var charPanel = _runePanels.FirstOrDefault(x => x.PanelType.ToString().ToLower() == playerType);
            count += charPanel.GetSelectedCount();
        }
        else
        {
            count += panel.GetSelectedCount();
        }

        count += _specialPanel.GetSelectedCount();
        return count;
    }
}
