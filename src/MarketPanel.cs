using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The costume list inside the market. It shows a few costumes at a time and scrolls by one.
/// </summary>
public class MarketPanel : UIWindow
{
    [SerializeField] private int _visibleCount = 3;

    private int _firstIndex;

    public override void OnEnable()
    {
        base.OnEnable();
        _firstIndex = 0;
        ShowCostumes();
    }

    /// <summary>
    /// Moves the shown range by the given number of costumes, staying inside the list.
    /// </summary>
    public void Scroll(int step)
    {
        var costumes = GetCostumes();
        _firstIndex = Mathf.Clamp(_firstIndex + step, 0, Mathf.Max(0, costumes.Count - _visibleCount));
        ShowCostumes();
    }

    private void ShowCostumes()
    {
        var costumes = GetCostumes();
        for (int i = 0; i < costumes.Count; i++)
        {
            costumes[i].gameObject.SetActive(i >= _firstIndex && i < _firstIndex + _visibleCount);
        }
    }

    private List<CostumeItem> GetCostumes()
    {
        return GetComponentsInChildren<CostumeItem>(true).ToList();
    }
}
