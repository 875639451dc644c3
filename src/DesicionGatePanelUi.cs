using UnityEngine;

/// <summary>
/// The two-option decision-gate panel. SelectedGate is set while a choice is shown; after a choice
/// the highlights are reset, and a language change re-translates the panel's texts.
/// </summary>
public class DesicionGatePanelUi : MonoBehaviour
{
    public bool SelectedGate;

    public void CloseHighlights()
    {
        foreach (var panel in GetComponentsInChildren<DesicionGatePanel>(true))
        {
            if (panel.highlight != null)
            {
                panel.highlight.SetActive(false);
            }
        }
    }

    public void RefreshContent()
    {
        var localization = Singleton<LocalizationHelper>.Instance;
        if (localization == null)
        {
            return;
        }

        foreach (var container in GetComponentsInChildren<LocalizationContainer>(true))
        {
            localization.RefreshObject(container);
        }
    }
}
