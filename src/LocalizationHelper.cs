/*
 * Loads the localized text rows for one language and picks the TextMeshPro font to show them in.
 * Start loads fonts from Resources into four dictionaries, one per font category, keyed by
 * language name. Init subscribes to the LoadLanguage event, settles the language and culture, then
 * calls RequestLanguageData. RequestLanguageData either reads the cached JSON file and fires the
 * callback at once, or sends a web request whose reply reaches OnDataLoad; OnDataLoad stores the
 * version, rewrites the cache and fires the callback. Lookups scan Contents, and GetFont indexes
 * the dictionaries by CurrentLanguage, so both need Start and a finished load first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;

public class LocalizationHelper : Singleton<LocalizationHelper>
{
    /// <summary>
    /// Lookups take the first row whose Key matches, so with a duplicate key only the first row's
    /// content is ever shown. The list is replaced wholesale on each load.
    /// </summary>
    [SerializeField]
    public List<LocalizationRow> Contents;
    /// <summary>
    /// After Init this is always one of the names in Languages, because Init falls back to the
    /// default for anything else.
    /// </summary>
    public string CurrentLanguage;
    public CultureInfo CurrentCulture;


    /// <summary>
    /// Callback from the latest Init. It is fired after the cached file is read, or later from
    /// OnDataLoad when a fetched reply arrives.
    /// </summary>
    private Action OnDataLoaded;
    /// <summary>
    /// A relative path, so File.Exists and File.ReadAllText resolve it against the process working
    /// directory.
    /// </summary>
    private string _fileName = "lang_data.json";
    private string _defaultLanguage = "english";

    /// <summary>
    /// Resources folder prefixes. The font name appended to each one comes from
    /// GetLanguageCategory, so english, for example, loads "2D/Fonts/generic".
    /// </summary>
    private string _fontFilePath = "2D/Fonts/";
    private string _gameEndFontsPath = "2D/Fonts/GameEnd/";
    private string _decisionGateFontsPath = "2D/Fonts/DecisionGates/";
    private string _selectedFontsPath = "2D/Fonts/Selected/";

    /// <summary>
    /// Each of these maps a language name to the font asset for its category. Several languages
    /// share one asset.
    /// </summary>
    private Dictionary<string, TMP_FontAsset> _fontDictionary = new Dictionary<string, TMP_FontAsset>();
    private Dictionary<string, TMP_FontAsset> _gameEndFonts = new Dictionary<string, TMP_FontAsset>();
    private Dictionary<string, TMP_FontAsset> _decisionGateFonts = new Dictionary<string, TMP_FontAsset>();
    private Dictionary<string, TMP_FontAsset> _selectedFonts = new Dictionary<string, TMP_FontAsset>();

    /// <summary>
    /// Init checks requested languages against this list, and FillLanguageDictionary loads one font
    /// entry per name in it.
    /// </summary>
    public List<string> Languages = new List<string>()
    {
        "turkish",
        "english",
        "japanese",
        "french",
        "spanish",
        "korean",
        "portuguese",
        "russian",
        "chinese",
        "ukrainian",
        "italian",
        "polish",
        "german"
    };
    public Action OnLanguageChange;

    /// <summary>
    /// Token from the last Subscribe call, kept so that the next Init can remove that subscription.
    /// </summary>
    string eventGuid = "xxx";
    void Start()
    {
        // The fonts are loaded here rather than in Init, so GetFont can find entries only after
        // Start has run.
        FillLanguageDictionary(_fontFilePath, _fontDictionary);
        FillLanguageDictionary(_decisionGateFontsPath, _decisionGateFonts);
        FillLanguageDictionary(_gameEndFontsPath, _gameEndFonts);
        FillLanguageDictionary(_selectedFontsPath, _selectedFonts);
    }
    public void Init(string language, Action onDataLoaded, bool force = false)
    {

        // Unsubscribing the previous token before subscribing again leaves one OnDataLoad handler,
        // however many times Init is called.
        EventManager.UnSubscribe(eventGuid);
        eventGuid = EventManager.Subscribe<List<LocalizationRow>>(ActionTypes.LoadLanguage, OnDataLoad);

        if (!Languages.Contains(language))
        {
            // An unlisted name such as "dutch" becomes "english".
            language = _defaultLanguage;
        }
        OnDataLoaded = onDataLoaded;
        CurrentLanguage = language;
        CurrentCulture = JallaRia.Utils.GetCulture(CurrentLanguage);
        RequestLanguageData(language, force);
    }

    void RequestLanguageData(string language, bool force)
    {
        // PlayerPrefs.GetInt returns 0 when the key is missing, so a first run compares the
        // player's version against 0.
        var version = PlayerPrefs.GetInt("language_version") ;

        // The data is fetched when there is no cached file, when force is set, or when the
        // player's version is newer than the stored one. For example, stored 3 and player 4 causes
        // a fetch. Otherwise the cache is read.
        if (!File.Exists(_fileName) || force || Singleton<CPlayerHelper>.Instance.Player.LanguageVersion > version)
        {

            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("GAME_LANGUAGE", language);
            var req = Request.Create(ActionTypes.LoadLanguage, dict, false);
            Singleton<WebApi>.Instance.Send(req);
            // The callback is not fired here; OnDataLoad fires it when the LoadLanguage reply
            // arrives.
            return;
        } 

        string str = File.ReadAllText(_fileName);
        Contents = JsonConvert.DeserializeObject<List<LocalizationRow>>(str);

        OnDataLoaded?.Invoke();
    }

    void OnDataLoad(List<LocalizationRow> data)
    {
        // The version is stored only after data arrives, so the next request uses the cache while
        // this version still matches.
        PlayerPrefs.SetInt("language_version", Singleton<CPlayerHelper>.Instance.Player.LanguageVersion);

        Contents = data;
        // The received rows are written back over the cache file, so the next start can load them
        // without a request.
        string str = JsonConvert.SerializeObject(Contents);
        SaveToFile(str);
        OnDataLoaded.Invoke();

    }

    void SaveToFile(string str) 
    {
        File.WriteAllText(_fileName, str);
    }
    public void RefreshScreen()
    {
        // FindObjectsOfType returns only active objects by default, so inactive containers keep
        // their old text until refreshed on their own.
        var list = UnityEngine.Object.FindObjectsOfType<LocalizationContainer>().ToList();

        foreach (var item in list)
        {
            RefreshObject(item);
        }

        // Listeners are told only after every found container has been updated.
        OnLanguageChange?.Invoke();
    }

    public void RefreshObject(LocalizationContainer container)
    {
        // A container with a null or empty Key never matches. A key with no row also leaves the
        // container's current text and font untouched.
        var row = Contents.FirstOrDefault(x => x.Key == container.Key && !string.IsNullOrEmpty(container.Key));
        if (row != null)
        {
            var type = GetFont(container.Type);

            container.SetText(row.Content, type);
        }
    }

    /// <summary>
    /// Returns null when the key is empty or has no row, rather than falling back to the key
    /// itself.
    /// </summary>
    public string GetContent(LocalizationContainer container)
    {
        var row = Contents.FirstOrDefault(x => x.Key == container.Key && !string.IsNullOrEmpty(container.Key));
        if (row != null)
        {
            return row.Content;
        }

        return null;
    }

    public Tuple<string, TMP_FontAsset> GetTranslation(string key, FontType type)
    {
        var row = Contents.FirstOrDefault(x => x.Key == key && !string.IsNullOrEmpty(key));
        // The font is looked up even when no row matches, so an unloaded font dictionary throws
        // here before the null return.
        var font = GetFont(type);
        if (row != null)
        {
            return new Tuple<string, TMP_FontAsset>(row.Content, font);
        }

        return null;
    }

    public string GetTranslation(string key)
    {
        var row = Contents.FirstOrDefault(x => x.Key == key && !string.IsNullOrEmpty(key));

        if (row != null)
        {
            return row.Content;
        }

        return null;
    }

    /// <summary>
    /// The dictionary indexer throws when CurrentLanguage is absent: KeyNotFoundException for an
    /// unknown name, or ArgumentNullException before Init has set it. Unrecognised FontType values
    /// fall back to the default fonts.
    /// </summary>
    public TMP_FontAsset GetFont(FontType type)
    {
        TMP_FontAsset font;

        switch (type)
        {
            case FontType.Default:
                font = _fontDictionary[CurrentLanguage];
                break;
            case FontType.DecisionGate:
                font = _decisionGateFonts[CurrentLanguage];
                break;
            case FontType.GameEnd:
                font = _gameEndFonts[CurrentLanguage];
                break;
            case FontType.Selected:
                font = _selectedFonts[CurrentLanguage];
                break;
            default:
                font = _fontDictionary[CurrentLanguage];
                break;
        }

        return font;
    }

    void FillLanguageDictionary(string path, Dictionary<string, TMP_FontAsset> dict)
    {
        foreach (var language in Languages)
        {
            var category = GetLanguageCategory(language);

            // Resources.Load returns null when no asset exists at that path, so a missing font is
            // stored as null rather than failing here.
            TMP_FontAsset asset = Resources.Load<TMP_FontAsset>(path + category);

            // Only the first entry for each language is kept, so calling this twice on the same
            // dictionary doesn't throw on duplicate keys.
            if (!dict.ContainsKey(language))
            {
                dict.Add(language, asset);
            }
        }
    }

    /// <summary>
    /// Maps a language to a font file name. Seven languages share "generic", ukrainian and russian
    /// share "slavic", and the rest keep their own name, so japanese loads "japanese".
    /// </summary>
    string GetLanguageCategory(string language)
    {
        if (language.Equals("turkish") || language.Equals("english") || language.Equals("italian") ||
            language.Equals("spanish") || language.Equals("french") || language.Equals("german") || 
            language.Equals("portuguese"))
        {
            return "generic";
        }

        if (language.Equals("ukrainian") || language.Equals("russian")) 
        {
            return "slavic";
        }
        return language;
    }

}
