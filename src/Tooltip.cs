using TMPro;
using UnityEngine;

/// <summary>
/// The rune description shown while a rune is hovered.
/// </summary>
public class Tooltip : MonoBehaviour
{
    public TextMeshProUGUI Text;

    public void SetText(string text, TMP_FontAsset font)
    {
        Text.font = font;
        Text.text = text;
    }
}
