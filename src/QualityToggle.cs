using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the quality toggles (LowQ, MedQ, HiQ) of the video settings. Switching it on applies
/// its quality level and saves it under "Quality", which the lobby reads on start.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class QualityToggle : MonoBehaviour
{
    [SerializeField] private int _qualityLevel;

    private Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Shows the saved level as the switched-on toggle; setting the saved level again is harmless.
    /// </summary>
    private void OnEnable()
    {
        _toggle.isOn = PlayerPrefs.GetInt("Quality", 1) == _qualityLevel;
    }

    private void OnValueChanged(bool isOn)
    {
        if (!isOn)
        {
            return;
        }

        PlayerPrefs.SetInt("Quality", _qualityLevel);
        QualitySettings.SetQualityLevel(_qualityLevel);
    }
}
