using TMPro;
using UnityEngine;

/// <summary>
/// A text to localize: LocalizationHelper finds the row for Key and sets the text with the font of
/// Type.
/// </summary>
public class LocalizationContainer : MonoBehaviour
{
    public string Key;
    public FontType Type;

    public void SetText(string text, TMP_FontAsset font)
    {
        var label = GetComponent<TMP_Text>();
        label.font = font;
        label.text = text;
    }
}
