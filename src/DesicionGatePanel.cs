using TMPro;
using UnityEngine;

/// <summary>
/// The card of one decision-gate option (Option 0 or 1); its highlight is switched on when that
/// option is chosen.
/// </summary>
public class DesicionGatePanel : MonoBehaviour
{
    public int Option;
    public GameObject highlight;
    public TextMeshProUGUI description;

    /// <summary>
    /// Shows what the option changes and, for a timed one, for how many minutes.
    /// </summary>
    public void SetGate(DesicionGate gate)
    {
        description.text = gate.OBJECT + " " + gate.OBJECT_VARIABLE + ": " + gate.VALUE + (gate.TIME > 0 ? ", " + gate.TIME + " min" : "");
    }
}
