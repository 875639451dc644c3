using UnityEngine;

/// <summary>
/// Added at run time to a castle's "floor" object, whose X scale is the grid's side
/// (SettingsHelper.GridDimensions); builds the placement grid with SettingsHelper.CellSize cells.
/// </summary>
public class GridFloor : MonoBehaviour
{
    public FloorGrid Grid;

    void Awake()
    {
        var cellSize = Mathf.Max(1, Singleton<SettingsHelper>.Instance.CellSize);
        Grid = new FloorGrid(transform.position, transform.lossyScale.x, cellSize);
    }
}
