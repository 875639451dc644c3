using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of every UI window. Display and Hide show or hide the window and tell the listeners
/// (the input device manager moves pad focus on these). While enabled, a window that runs the
/// base OnEnable is the current window of the scene's UI manager; when it is disabled the most
/// recently enabled window that is still open takes over.
/// </summary>
public class UIWindow : MonoBehaviour
{
    public static Action<UIWindow> OnWindowDisplayed;
    public static Action<UIWindow> OnWindowHidden;

    /// <summary>
    /// The button that gets pad focus when this window becomes current.
    /// </summary>
    public UISelectable DefaultButton;

    protected LocalizationHelper _localizationHelper;

    /// <summary>
    /// Windows that took the current-window role, oldest first.
    /// </summary>
    private static readonly List<UIWindow> _openWindows = new List<UIWindow>();

    public virtual void OnEnable()
    {
        _openWindows.Remove(this);
        _openWindows.Add(this);
        SetManagerWindow(this);
        SetDisplay();
    }

    public virtual void OnDisable()
    {
        _openWindows.Remove(this);

        if (GetManagerWindow() == this)
        {
            SetManagerWindow(_openWindows.LastOrDefault(x => x != null && x.isActiveAndEnabled));
        }
    }

    public void Display()
    {
        gameObject.SetActive(true);
        OnWindowDisplayed?.Invoke(this);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        OnWindowHidden?.Invoke(this);
    }

    /// <summary>
    /// Refreshes the translated texts inside the window. Texts of hidden windows miss a language
    /// change (the refresh only finds shown objects), so this runs whenever the window is shown.
    /// </summary>
    public virtual void SetDisplay()
    {
        if (_localizationHelper == null)
        {
            _localizationHelper = Singleton<LocalizationHelper>.Instance;
        }

        if (_localizationHelper == null || _localizationHelper.Contents == null || string.IsNullOrEmpty(_localizationHelper.CurrentLanguage))
        {
            return;
        }

        foreach (var container in GetComponentsInChildren<LocalizationContainer>())
        {
            _localizationHelper.RefreshObject(container);
        }
    }

    public void OnClick()
    {
        Singleton<AudioManager>.Instance?.PlayUISFX(AudioKey.Click);
    }

    public void OnClickBack()
    {
        Singleton<AudioManager>.Instance?.PlayUISFX(AudioKey.ClickBack);
    }

    /// <summary>
    /// Modulo that stays positive, so stepping left from index 0 wraps to the last entry.
    /// </summary>
    protected int Mod(int value, int count)
    {
        return (value % count + count) % count;
    }

    private static UIWindow GetManagerWindow()
    {
        if (Singleton<LobbyUIManager>.Instance != null)
        {
            return Singleton<LobbyUIManager>.Instance.CurrentWindow;
        }

        if (Singleton<UIManager>.Instance != null)
        {
            return Singleton<UIManager>.Instance.CurrentWindow;
        }

        return null;
    }

    private static void SetManagerWindow(UIWindow window)
    {
        if (Singleton<LobbyUIManager>.Instance != null)
        {
            Singleton<LobbyUIManager>.Instance.CurrentWindow = window;
        }
        else if (Singleton<UIManager>.Instance != null)
        {
            Singleton<UIManager>.Instance.CurrentWindow = window;
        }
    }
}
