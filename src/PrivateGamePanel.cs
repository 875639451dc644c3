using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The private-room panel. Its sub-windows are the main choice, "create" (shows the room code the
/// server made for this party) and "join" (the player types a friend's code). Battle joins the
/// typed room, so both parties look for a match with the same code.
/// </summary>
public class PrivateGamePanel : UIWindow
{
    public UIWindow _mainWindow;
    public UIWindow _createWindow;
    /// <summary>
    /// The room code: filled in with the created code, or typed in to join.
    /// </summary>
    public TMP_InputField codeText;

    private int _createdCode;
    private string _codeSubscription;

    private void Start()
    {
        _codeSubscription = EventManager.SubscribeLocal<int>(LocalActionTypes.CreateRoomCode, OnRoomCodeCreated);
    }

    private void OnDestroy()
    {
        if (_codeSubscription != null && EventManager.Instance != null)
        {
            EventManager.UnSubscribeLocal(_codeSubscription);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        ShowSubMenu(_mainWindow);
    }

    private void OnRoomCodeCreated(int code)
    {
        _createdCode = code;

        if (codeText != null)
        {
            codeText.text = code.ToString();
        }
    }

    /// <summary>
    /// Shows one sub-window and hides the others.
    /// </summary>
    public void ShowSubMenu(UIWindow window)
    {
        foreach (var subWindow in GetComponentsInChildren<UIWindow>(true).Where(x => x != this && x != window))
        {
            subWindow.gameObject.SetActive(false);
        }

        window?.Display();
    }

    /// <summary>
    /// Joins the room whose code was typed in; with the party's own code nothing needs joining.
    /// </summary>
    public void Battle()
    {
        int code;
        if (codeText == null || !int.TryParse(codeText.text, out code) || code <= 0 || code == _createdCode)
        {
            return;
        }

        Singleton<LobbyScene>.Instance?.SetCode(code);
    }

    /// <summary>
    /// Cancel steps back from a sub-window to the main choice, and closes the panel from there.
    /// </summary>
    public void Minimize()
    {
        if (_mainWindow != null && !_mainWindow.gameObject.activeSelf)
        {
            OnClickBack();
            ShowSubMenu(_mainWindow);
            return;
        }

        Hide();
    }
}
