using UnityEngine;

/// <summary>
/// The two-option decision-gate panel. SelectedGate is set once the player has chosen, until the
/// team's choice has been shown; then the highlights are reset. A language change re-translates the
/// panel's texts.
/// </summary>
public class DesicionGatePanelUi : MonoBehaviour
{
    public bool SelectedGate;

    /// <summary>
    /// While the panel is shown and nothing is chosen yet, FirstChoice (F1) takes option 0 and
    /// SecondChoice (F2) option 1, the names the Twitch poll gives the options.
    /// </summary>
    private void Update()
    {
        if (SelectedGate)
        {
            return;
        }

        if (Input.GetButtonUp("FirstChoice"))
        {
            Choose(0);
        }
        else if (Input.GetButtonUp("SecondChoice"))
        {
            Choose(1);
        }
    }

    public void Choose(int option)
    {
        SelectedGate = true;
        CPlayerHelper.Instance.Player.PlayerServerObject.ChooseDesicionGate(option);
    }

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
