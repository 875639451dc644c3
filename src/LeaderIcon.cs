/*
 * Shows or hides the assigned UI Image by toggling its enabled flag, leaving the GameObject
 * active.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderIcon : MonoBehaviour
{
    public Image Icon;
    public int Index = -1;

    public void Show()
    {
        Icon.enabled = true;
    }

    public void Hide()
    {
        Icon.enabled = false;
    }
}
