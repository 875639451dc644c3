using UnityEngine;

/// <summary>
/// One themed variant of a castle; the castle shows the variant whose name matches the theme.
/// </summary>
public class ThemeContainer : MonoBehaviour
{
    public string ThemeName;
}
