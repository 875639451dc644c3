/*
 * Serializable pairing of a UI button with its window.
 */
using UnityEngine.UI;

[System.Serializable]
public class LobbyButton
{
    public Button Button;
    public UIWindow Window;
}
