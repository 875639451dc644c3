/*
 * Settings section for language choice and a Twitch toggle. On first enable, it fills the dropdown
 * with upper-cased language names and selects the current language, or captions ENGLISH when none
 * matches. It also wires ChangeSystemLanguage to value changes. A pick notifies listeners,
 * refreshes the decision gate panel, reinitializes localization and saves the choice to
 * PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JallaRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;

public class GeneralPanel : UIWindow
{
    private bool isDataSet = false;
    [SerializeField] private TMP_Dropdown _dropDownMenu;
    [SerializeField] public Toggle _twitchToggle;
    public Button TwitchButton;
    public static Action OnLanguageChanged;

    
    
    public override void OnEnable()
    {
        // The base enable and disable hooks run only when a UIManager instance exists.
        if (Singleton<UIManager>.Instance != null)
        {
            base.OnEnable();
            
        }

        if (!isDataSet)
        {
            var languages = Singleton<LocalizationHelper>.Instance.Languages;
            var upperLanguages = new List<string>();
            foreach (var language in languages)
            {
                // en-US upper-casing keeps labels independent of the device culture.
                upperLanguages.Add(language.ToUpper(new CultureInfo("en-US")));
            }

            languages = upperLanguages;

            if (languages != null && _dropDownMenu!=null)
            {
                _dropDownMenu?.ClearOptions();
                _dropDownMenu?.AddOptions(languages);
                
                var actualLang = _dropDownMenu.options.FirstOrDefault(x =>
                    Extensions.StringCompare(x.text, Singleton<LocalizationHelper>.Instance.CurrentLanguage));
                
                if (actualLang!=null)
                {
                    var langIndex = _dropDownMenu.options.IndexOf(actualLang);
                    _dropDownMenu.value = langIndex;
                   
                }
                else
                {
                    // With no match, the dropdown value stays unchanged and only the caption shows
                    // ENGLISH.
                    _dropDownMenu.captionText.text = SystemLanguage.English.ToString().ToUpper(new CultureInfo("en-US"));
                }
                
                _dropDownMenu.RefreshShownValue();
            }

            // Guarded by isDataSet, the listener is added once, so each pick calls
            // ChangeSystemLanguage a single time.
            _dropDownMenu?.onValueChanged.AddListener( ChangeSystemLanguage);
            isDataSet = true;
            
        }
    }

    public void ChangeSystemLanguage(int index)
    {
        
        // Example: option FRENCH becomes french, which Init receives and PlayerPrefs stores under
        // "language".
        string str = _dropDownMenu.options[index].text.ToLower(new CultureInfo("en-US"));
       
        OnLanguageChanged?.Invoke();
        var localization = Singleton<LocalizationHelper>.Instance;
        
        FindObjectOfType<DesicionGatePanelUi>()?.RefreshContent();
        
      localization.Init(str,()=>localization.RefreshScreen(), true);
        
        PlayerPrefs.SetString("language",str);
    }

    /// <summary>
    /// Only turns the toggle on; nothing here turns it off.
    /// </summary>
    public void OnConnectTwitch()
    {
        if (_twitchToggle == null) return;
        _twitchToggle.isOn = true;
    }
    

    public override void OnDisable()
    { 
        if (Singleton<UIManager>.Instance != null)
        {
            base.OnDisable();
           
        }
    }
}
