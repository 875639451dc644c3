using UnityEngine;

/// <summary>
/// The card of one decision-gate option (Option 0 or 1); its highlight is switched on when that
/// option is chosen.
/// </summary>
public class DesicionGatePanel : MonoBehaviour
{
    public int Option;
    public GameObject highlight;
}
