using UnityEngine;

/// <summary>
/// The HUD bar that shows how far each minion on the field has marched: one marker per minion,
/// in its team's colour.
/// </summary>
public class MinionProgressPanel : MonoBehaviour
{
    [SerializeField] private MinionIndicator _indicatorPrefab;

    /// <summary>
    /// A minion gets one marker; later calls for the same minion keep it.
    /// </summary>
    public void CreateIndicator(CMinion minion)
    {
        if (minion == null || minion.Indicator != null || _indicatorPrefab == null)
        {
            return;
        }

        var indicator = Instantiate(_indicatorPrefab, transform);
        int team = minion.Minion.Team;
        indicator.UnitObj = minion.Minion;
        indicator.Team = team;
        indicator.SetTriangle(team);
        indicator.InitialRotate(team);
        minion.Indicator = indicator;
    }
}
