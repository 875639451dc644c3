/*
 * Rune button that shows a tooltip and frame on hover and handles picking a rune for the player's
 * loadout. SetData attaches a RuneData and its RunePanel and derives the category from the rune's
 * player type. Sprites load from Resources paths built from that type and the rune type, with
 * _disabled or _active suffixes. OnSelect checks category and limits, records the pick with
 * CRuneHelper, and SetSelected mirrors it into the RuneWindow's two slots. ForMainScreen runes
 * skip tooltips and window lookups and only open the rune window on click.
 */
using System;
using JallaRia;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CRune : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
    public RuneCategory Type;
    public string Description;
    public Button Button;
    public RuneData Data;
    public bool Selected;
    private Tooltip _toolTip;
    public Vector2 _offset;
    public bool ForMainScreen;
    [SerializeField] private Image _image;
    private Sprite _unselectedSprite;
    private RunePanel _panel;
    private RuneWindow _window;
    private LocalizationHelper _localizationHelper;
    public bool IsBottom;
    public GameObject Frame;

    public void OnPointerEnter(PointerEventData eventData)
    {
        
        OnSelected(true);
        
        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnSelected(false);
    }

    public void OnSelected(bool isSelected)
    {
        ActivateTooltip(isSelected);
        if (Frame != null)
            Frame.SetActive(isSelected);
    }
    
    /// <summary>
    /// Main-screen runes never show a tooltip; Awake leaves _toolTip unset for them.
    /// </summary>
    public void ActivateTooltip(bool isEnabled)
    {
        if (ForMainScreen)
        {
            return;
        }
            
        
       
        
        if (isEnabled)
        {
             // The description is translated again on each hover, so it follows the current
             // language.
             Description = global::JallaRia.Utils.GetTranslation(Data);
             
            // Places the tooltip one unit right and up from the rune in world space.
            _toolTip.transform.position = transform.position + new Vector3(1, 1);
            var font = Singleton<LocalizationHelper>.Instance?.GetFont(FontType.Default);
            _toolTip.SetText(Description,font);
            _toolTip.gameObject.SetActive(true);
        }
        else
        {
            _toolTip.SetText("", null);
            _toolTip.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The common component lookups come before the ForMainScreen return. Main-screen runes
    /// therefore keep _window and _toolTip null.
    /// </summary>
    private void Awake()
    {
        _unselectedSprite = Resources.Load<Sprite>("2D/Runes/unselected");
        _image = GetComponent<Image>();
        Button = GetComponent<Button>();
        _localizationHelper = Singleton<LocalizationHelper>.Instance;
        if (ForMainScreen)
        {
            return;
        }

        _toolTip = FindObjectOfType<RuneWindow>().ToolTip;
        _window = GameObject.FindObjectOfType<RuneWindow>();
        
        if (TryGetComponent(out UISelectable selectable))
        {
            selectable.Window = _window;
        }
    }

    public void OnSelect()
    {
        // Runes of another character's category are ignored (special runes suit every character),
        // compared by enum name without case.
        if (!this.ForMainScreen && Type != RuneCategory.Special && Type.ToString().ToLower() !=  Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject.Type.ToString().ToLower())
        { 
            return;
        }
        
        // A rune already chosen ignores repeat clicks.
        if (Selected)
        {
            return;
        }

        if (ForMainScreen)
        {
            Singleton<LobbyUIManager>.Instance.ShowRuneWindow();
            return;
        }

        var nrOfSelectedRunes = _window.GetTotalSelectedCount(_panel);
        // Count is taken before this rune is added: the two slots, or this panel at its
        // SelectionLimit, take no more.
        if (nrOfSelectedRunes >= 2 || _panel.GetSelectedCount() >= _panel.SelectionLimit)
        {
            return;
        }


        Singleton<CRuneHelper>.Instance.SelectRune(Data.ID);
        SetSelected(true);
        // The count now includes this rune, so 1 or 2 tells DisplaySelectedRune which slot to
        // fill.
        nrOfSelectedRunes++;
        _window.DisplaySelectedRune(nrOfSelectedRunes, Data,_panel);
        _window?.OnClick();
        
    }

    /// <summary>
    /// Reloads the empty-slot sprite if Awake has not cached it yet.
    /// </summary>
    public void Clean()
    {
        Data = null;
        if (_unselectedSprite == null)
            _unselectedSprite = Resources.Load<Sprite>("2D/Runes/unselected");
        _image.sprite = _unselectedSprite;
    }


    public void SetData(RuneData data, RunePanel panel)
    {
        _panel = panel;
        Data = data;
        Description = Utils.GetTranslation(data);
       
        Type = GetType(data);
        
        
    }

    /// <summary>
    /// Matches PLAYER_TYPE to a RuneCategory by exact enum name. Null gives None, and an unknown
    /// name makes Enum.Parse throw.
    /// </summary>
    private RuneCategory GetType(RuneData data)
    {
        var t = data.PLAYER_TYPE;

        if (t is null) return RuneCategory.None;
        return (RuneCategory) Enum.Parse(typeof(RuneCategory), t);
    }
    
    public void Enable()
    {
        
        Selected = false;
        SetImage(true);
        _image.color = new Color(1, 1, 1, 1);
        Button.interactable = true;
    }
    /// <summary>
    /// Loads 2D/Runes/&lt;player type&gt;/&lt;cleaned rune type&gt;, adding _disabled when state is
    /// false. A missing path gives a null sprite.
    /// </summary>
    public void SetImage(bool state)
    {
        var spr = Resources.Load<Sprite>("2D/Runes/" + Data.PLAYER_TYPE + "/" + Data.TYPE.Clean() + (state ? "" : "_disabled"));
        if (_image == null)
            _image = GetComponent<Image>();
        _image.sprite = spr;
    }
    
    public void Disable()
    {
        
        SetImage(false);
        _image.color = new Color(1,1,1,1);
        Button.interactable = false;
    }

    public void SetSelected(bool state)
    {
        Selected = state;
        if (state)
        {
            var spr = Resources.Load<Sprite>("2D/Runes/" + Data.PLAYER_TYPE + "/" + Data.TYPE.Clean() +"_active");
            _image.sprite = spr;
        }
        else
        {
            var spr = Resources.Load<Sprite>("2D/Runes/" + Data.PLAYER_TYPE + "/" + Data.TYPE.Clean());
            _image.sprite = spr;
        }
        

        // Slot 1 takes SelectedRunes[0] and slot 2 takes SelectedRunes[1], following the window's
        // total count.
        var nrOfSelectedRunes = _window.GetTotalSelectedCount(_panel);
        if (nrOfSelectedRunes == 1)
        {
            _window.SelectedRune1.SetData(Singleton<CRuneHelper>.Instance.SelectedRunes[0],null);
            _window.SelectedRune1.SetImage(true);
        }
        else if(nrOfSelectedRunes == 2)
        {
            _window.SelectedRune2.SetData(Singleton<CRuneHelper>.Instance.SelectedRunes[1],null);
            _window.SelectedRune2.SetImage(true);
        }
    }

    public void SetSelectedImage(bool state)
    {
        
    }
}
