/*
 * Hosts the settings tabs and keeps at most one open: a click resets every item before opening the
 * chosen one. On enable it detects the game scene by name and rebinds each item. Outside the game
 * it then opens General; inside it, it shows the in-game buttons. Minimize either closes the
 * window, returns to the settings list through UIManager, or hides.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class SettingsWindow : UIWindow
{
    [SerializeField] private List<SettingsItem> items;
    [SerializeField] private VideoSettings _videoSettings;
    [SerializeField] private AudioPanel _audioSettings;
    [SerializeField] public GeneralPanel GeneralSettings;
    [SerializeField] private TextMeshProUGUI _headerText;
    [SerializeField] public GameObject _inGameSettingsButtons;
    [SerializeField] public GameObject BGPanel;
    
    public UISelectable ExitButton;
    public TextMeshProUGUI HeaderText;
    public bool IsInGame;
    
    public void OnClickItem(SettingsItem item)
    {
        // Every tab is closed first. The item opened is the first whose Type matches, not
        // necessarily the instance passed in.
        items.ForEach(x => x.OnRemoveItemClick());
        items.FirstOrDefault(x => x.Type == item.Type)?.OnItemClicked();
        OnClick();
    }
    public void HideInGameButtons()
    {
        _inGameSettingsButtons?.SetActive(false);
    }

    public override void OnEnable()
    {
        IsInGame = SceneManager.GetActiveScene().name.StringCompare("GameScene");
        // Each item is bound before any reset so that Button is set when colors are restored.
        items.ForEach(x => x.SetDefaults());
        items.ForEach(x => x.OnRemoveItemClick());
        
        if (!IsInGame)
        {
            items.FirstOrDefault(x => x.Type == ItemType.General)?.OnItemClicked();
        }
        else
        {
            _inGameSettingsButtons?.SetActive(true);
        }

        base.OnEnable();
    }

    public void Minimize()
    {
        // Finds the tab whose panel is currently showing, if any.
        var panel = items.Where(x => x.Panel != null).ToList().FirstOrDefault(x => x.Panel.gameObject.activeInHierarchy);
        // In game with no tab open, the window closes and UIManager's flag is cleared. In game
        // with a tab open, it goes back to the settings list. Outside the game it simply hides.
        if (IsInGame && panel == null && gameObject.activeInHierarchy)
        {
            Hide();
            Singleton<UIManager>.Instance.isSettingsDisplayed = false;
        }
        else if (IsInGame)
            Singleton<UIManager>.Instance?.ReturnToSettings();
        else if (gameObject.activeInHierarchy)
            Hide();
    }

    public void SetLanguage(int index)
    {
        OnClick();
        GeneralSettings?.ChangeSystemLanguage(index);
    }

    public void ConnectToTwitch()
    {
        GeneralSettings?.OnConnectTwitch();
    }
    
    public void RemoveClickFromAll()
    {
        items.ForEach(x => x.OnRemoveItemClick());
    }

    public void ChangeHeaderText(string text)
    {
        if (_headerText != null)
        {
            _headerText.text = text;
        }
    }
}
