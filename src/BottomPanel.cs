/*
 * Lobby panel where the local player steps through character types and visual themes with
 * left/right arrows, sees their localized names, and gets a slide-in notification message.
 * OnEnable builds the choice lists once and subscribes SetDisplay to language changes, and
 * OnDisable removes that subscription. ChangeCharacter and ChangeTheme both step through OnChange,
 * which wraps around the list. They then push the choice outward, to the local LobbyPlayer and
 * lobby presets or to the player's stored theme name, and relabel through SetDisplay and
 * SetTranslation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JallaRia;
using Mirror.Authenticators;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BottomPanel : UIWindow
{
    [SerializeField] private TextMeshProUGUI _characterText;
    [SerializeField] private TextMeshProUGUI _themeText;
    private List<Theme> _themes;
    private List<PlayerType> _characters;
    private bool _isDataSet;
    private PlayerType _selectedCharacter;
    private Theme _selectedTheme;

    public GameObject ArrowL;
    public GameObject ArrowR;
    public List<Button> ThemeSelectionButtons;
    public GameObject NotificationPanel;

    /// <summary>
    /// Number part of each character's localization key. SetDisplay indexes this directly, so the
    /// selected type must have an entry here.
    /// </summary>
    private Dictionary<PlayerType, int> _playerTranslationKeys = new Dictionary<PlayerType, int>
    {
        { PlayerType.Commander, 179 },
        { PlayerType.Engineer, 180 },
        { PlayerType.Blacksmith, 181 },
        { PlayerType.Armorer, 182 }
    };

    /// <summary>
    /// Theme-to-key numbers, used by SetDisplay in the same way; each selectable Theme needs an
    /// entry.
    /// </summary>
    private Dictionary<Theme, int> _themeTranslationKeys = new Dictionary<Theme, int>
    {
        { Theme.Viking, 183 },
        { Theme.Egypt, 184 },
        { Theme.Default, 185 },
    };

    public override void OnDisable()
    {
        Singleton<LocalizationHelper>.Instance.OnLanguageChange -= SetDisplay;
    }

    /// <summary>
    /// Holds the rising tween so a new message can kill it before starting again.
    /// </summary>
    private Tween _tween;

    /// <summary>
    /// Raises the panel to world y 140 over 1 s, waits 2 s, lowers it to y 0 over 1 s, then clears
    /// and hides it, about 4 s in all. Without an assigned panel it does nothing.
    /// </summary>
    public void ShowMessage(string message)
    {
        
        if (NotificationPanel == null) return;
        
        
        NotificationPanel.SetActive(true);
        NotificationPanel.GetComponentInChildren<TextMeshProUGUI>().text = message ;
        
        var rect = NotificationPanel.GetComponent<RectTransform>();

        if (_tween != null)
        {
            DOTween.Kill(_tween);
        }
     
        _tween= rect.DOMoveY(140, 1f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            DOVirtual.DelayedCall(2f, () =>
            {
             
                   rect.DOMoveY(0, 1f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        NotificationPanel.GetComponentInChildren<TextMeshProUGUI>().text =  "";            
                        NotificationPanel.SetActive(false);
                    });
        
            });
        });
     
        
    }

    public override void OnEnable()
    {
        // Lists are built only on the first enable, so later enables keep the current selection.
        if (!_isDataSet)
        {
            _themes = Utils.GetEnumValues<Theme>();
            _characters = Utils.GetEnumValues<PlayerType>();
            _characters.Remove(PlayerType.Unsetted);
            // The starting character is the fourth entry left after Unsetted is removed.
            _selectedCharacter = _characters[3];
            // The theme is parsed back from the name ChangeTheme stores; Enum.Parse throws if the
            // string names no Theme.
            _selectedTheme = (Theme)Enum.Parse(typeof(Theme), Singleton<CPlayerHelper>.Instance.Player.CurrentTheme);
            SetDisplay();
            _isDataSet = true;
        }

        // Subscribing on every enable pairs with the removal in OnDisable, so SetDisplay is
        // attached once at a time.
        _localizationHelper = Singleton<LocalizationHelper>.Instance;
        if (_localizationHelper != null)
            _localizationHelper.OnLanguageChange += SetDisplay;
    }

    /// <summary>
    /// Applies the next or previous character to the local networked lobby player, then reloads
    /// that type's preset and runes. A local LobbyPlayer must exist in the scene.
    /// </summary>
    public void ChangeCharacter(bool isRight)
    {
        _selectedCharacter = OnChange(isRight, _selectedCharacter, _characters);
        var localPlayer = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        localPlayer.ChangeType(_selectedCharacter);
        SetDisplay();
        Singleton<LobbyUIManager>.Instance.LoadPreset(_selectedCharacter);
        Singleton<LobbyScene>.Instance.SetPlayerRunes();
    }

    public void SetCharacter(PlayerType type)
    {
        _selectedCharacter = type;
        SetDisplay();
    }

    /// <summary>
    /// Forces Commander for the tutorial. A missing local player is tolerated here, and the preset
    /// still loads.
    /// </summary>
    public void SetAsTutorial()
    {
        var localPlayer = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.isLocalPlayer);
        localPlayer?.ChangeType(PlayerType.Commander);
        _selectedCharacter = PlayerType.Commander;
        SetDisplay();
        Singleton<LobbyUIManager>.Instance.LoadPreset(_selectedCharacter);
    }

    public void ChangeTheme(bool isRight)
    {
        _selectedTheme = OnChange(isRight, _selectedTheme, _themes);
        Singleton<CPlayerHelper>.Instance.Player.CurrentTheme = _selectedTheme.ToString();
        SetDisplay();
    }

    /// <summary>
    /// Steps one place from the current value's index, wrapping through Mod. With four items, index
    /// 3 going right gives Mod(4, 4) = 0. A value not in the list has index -1, so going right
    /// lands on index 0.
    /// </summary>
    public T OnChange<T>(bool isRight, T initialVal, List<T> arr)
    {
        var newDir = isRight ? 1 : -1;

        var newVal = initialVal;
        var ind = Array.IndexOf(arr.ToArray(), newVal);
        var newIndex = Mod(ind + newDir, arr.Count);
        newVal = arr[newIndex];
        return newVal;
    }

    public override void SetDisplay()
    {
        base.SetDisplay();
        SetTranslation(_characterText, _playerTranslationKeys[_selectedCharacter]);
        SetTranslation(_themeText, _themeTranslationKeys[_selectedTheme]);
    }

    /// <summary>
    /// Builds keys such as key_179. An empty translation leaves the label's current text.
    /// </summary>
    public void SetTranslation(TextMeshProUGUI textItem, int key)
    {
        var translationKey = "key_" + key;
        var (str, font) = Singleton<LocalizationHelper>.Instance.GetTranslation(translationKey, FontType.Default);
        if (!string.IsNullOrEmpty(str))
        {
            textItem.SetTextContent(font, str);
        }
    }
}
