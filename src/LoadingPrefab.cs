/*
 * A loading overlay window. Both Init overloads set a black background at the given opacity and
 * start the icon's animations. Only the text variant can show a cancel button and set the text.
 * Enabling reloads localization for the current language and refreshes the screen. Disabling
 * points the lobby UI's current window at a market panel or at the base window.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPrefab : UIWindow
{
    public TextMeshProUGUI ContentText;
    public GameObject Icon;
    public Image Background;
    public Button CancelButton;

    /// <summary>
    /// Adds 90 degrees about local z over 0.3 seconds and yoyos, so the icon swings back and forth.
    /// </summary>
    Vector3 rotationAngle = new Vector3(0, 0, 90);
    float rotationDuration = 0.3f;
    float shakeDuration = 0.2f;
    Vector3 shakeStrength = new Vector3(0, 0, 10);
    int shakeVibrato = 3;
    float shakeRandomness = 30;
    bool shakeFadeOut = true;

    Action _cancelAction;

    public void Init(string text, TMP_FontAsset font, float opacity, Action cancelAction)
    {
        _cancelAction = cancelAction;

        Background.color = new Color(0, 0, 0, opacity);
        // The cancel button appears only when a cancel action is given.
        CancelButton.gameObject.SetActive(cancelAction != null);

        // SetLink ties both tweens to this GameObject, so they are killed when it is destroyed.
        Icon.GetComponent<RectTransform>().DORotate(rotationAngle, rotationDuration, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Yoyo).SetLink(gameObject);
        Icon.GetComponent<RectTransform>().DOShakeRotation(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness, shakeFadeOut, ShakeRandomnessMode.Harmonic).SetLink(gameObject);

        ContentText.font = font;
        ContentText.text = text;
    }


    /// <summary>
    /// This variant shows no cancel button, leaves the font as it is and clears the text.
    /// </summary>
    public void Init(float opacity)
    {
        Background.color = new Color(0, 0, 0, opacity);
        CancelButton.gameObject.SetActive(false);

        Icon.GetComponent<RectTransform>().DORotate(rotationAngle, rotationDuration, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Yoyo).SetLink(gameObject);
        Icon.GetComponent<RectTransform>().DOShakeRotation(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness, shakeFadeOut, ShakeRandomnessMode.Harmonic).SetLink(gameObject);

        ContentText.text = "";
    }

    public override void OnEnable()
    {
        base.OnEnable();

        OnWindowDisplayed?.Invoke(this);
        FakeDisplay();
    }

    void FakeDisplay()
    {
        LocalizationHelper localizationHelper = Singleton<LocalizationHelper>.Instance;
        if (localizationHelper != null)
        {
            localizationHelper.Init(localizationHelper.CurrentLanguage, () => { localizationHelper.RefreshScreen(); });
        }
    }
    public void OnCancelClick()
    {
        // Matchmaking is flagged off before the caller's cancel action runs, and only when a lobby
        // scene exists.
        if (Singleton<LobbyScene>.Instance != null)
            Singleton<LobbyScene>.Instance.IsMatchmaking = false;

        _cancelAction?.Invoke();
    }

    public override void OnDisable()
    {
        if (Singleton<LobbyUIManager>.Instance != null)
        {
            // The market panel becomes the current window only when an input device manager exists
            // and a MarketPanel is in the scene. Otherwise the base window does.
            if (Singleton<InputDeviceManager>.Instance != null && FindObjectOfType<MarketPanel>() != null)
            {
                Singleton<LobbyUIManager>.Instance.CurrentWindow = FindObjectOfType<MarketPanel>();
            }
            else
            {
                Singleton<LobbyUIManager>.Instance.CurrentWindow = Singleton<LobbyUIManager>.Instance.BaseWindow;
            }
        }

        OnWindowHidden?.Invoke(this);
    }
}
