/*
 * When enabled under a SettingsWindow, makes that parent the UIManager's current window; without a
 * UIManager instance it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonsWindow : UIWindow
{
  
    public override void OnEnable()
    {
        if (Singleton<UIManager>.Instance != null)
        {
            if (GetComponentInParent<SettingsWindow>() != null)
            {
                Singleton<UIManager>.Instance.CurrentWindow = GetComponentInParent<SettingsWindow>();
            }
        }
    }
}
