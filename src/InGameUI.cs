/*
 * Runs the in-game HUD shell. Awake hides all four edge panels, and the local CreatePlayer event
 * shows the top, bottom and left panels, adding the right panel only for a Commander. The class
 * also builds floating NameLabel objects from a Resources prefab, parented either to the
 * toggleable indicator panel or to the main canvas.
 */
using System.Collections.Generic;
using DG.Tweening;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class InGameUI : MonoBehaviour
{
    [SerializeField] private Transform TopPanel;
    [SerializeField] private Transform BottomPanel;
    [SerializeField] private Transform LeftPanel;
    [SerializeField] private Transform RightPanel;
    [SerializeField] public PlayerPanel[] playerNames;
    public Dictionary<string,NameLabel> nameLabels = new Dictionary<string, NameLabel>();
    
    private void Awake()
    {
        TopPanel.gameObject.SetActive(false);
        BottomPanel.gameObject.SetActive(false);
        LeftPanel.gameObject.SetActive(false);
        RightPanel.gameObject.SetActive(false);
    }

    private string _createPlayerSubscription;

    private void Start()
    {
        // The true argument includes inactive children, which is needed because Awake has already
        // deactivated BottomPanel.
        playerNames = BottomPanel.GetComponentsInChildren<PlayerPanel>(true);
        _createPlayerSubscription = EventManager.SubscribeLocal<PlayerMessage>(LocalActionTypes.CreatePlayer,OnPlayerJoinedGame);
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when Start never subscribed or when no EventManager instance
        // remains.
        if (_createPlayerSubscription != null && EventManager.Instance != null)
        {
            EventManager.UnSubscribeLocal(_createPlayerSubscription);
        }
    }

    private void OnPlayerJoinedGame(PlayerMessage pm)
    {
        TopPanel.gameObject.SetActive(true);
        BottomPanel.gameObject.SetActive(true);
        LeftPanel.gameObject.SetActive(true);
        var loc = Singleton<LocalizationHelper>.Instance;
        // Re-initialises localization with the current language and refreshes the screen in the
        // callback, so the newly shown panels get localized text.
        loc.Init(loc.CurrentLanguage,() =>
        {
            loc.RefreshScreen();
        });
        
        if (pm.Type == PlayerType.Commander)
        {
            RightPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The transform parameter is the label's owner, passed to NameLabel.Init; it hides this
    /// component's own transform. Toggleable labels go under IndicatorPanel, so they are only
    /// visible while that panel is active.
    /// </summary>
    public NameLabel CreatePanel(string name, Transform transform, bool Toggleable, bool isMinion)
    {
        var gui = Resources.Load("Shared/Ui/NameLabel") as GameObject;
        Transform transf;

        if (Toggleable)
        {
            transf = Singleton<SettingsHelper>.Instance.IndicatorPanel.transform;
        }
        else
        {
            transf = Singleton<SettingsHelper>.Instance.mainCanvas.transform;
        }

        var label = Instantiate(gui,transf).GetComponent<NameLabel>();
        label.Init(name,transform, isMinion);
        return label;
    }

    public NameLabel SetNamePanel(string text, Transform owner, bool Toggleable, bool isMinion = false)
    {
        return CreatePanel(text, owner, Toggleable, isMinion);
    }

}
