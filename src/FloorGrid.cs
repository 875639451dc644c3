using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The square placement grid of one castle floor, in world axes around the floor's position: side
/// cells of cellSize each. Item footprints snap to the cells nearest their pivots.
/// </summary>
public class FloorGrid
{
    private readonly Cell[,] _cells;
    private readonly Vector3 _origin;
    private readonly float _cellSize;
    private readonly int _count;

    public FloorGrid(Vector3 center, float side, float cellSize)
    {
        _cellSize = cellSize;
        _count = Mathf.Max(1, Mathf.FloorToInt(side / cellSize));
        _origin = center - new Vector3(_count * cellSize / 2f, 0f, _count * cellSize / 2f);
        _cells = new Cell[_count, _count];
        for (int x = 0; x < _count; x++)
        {
            for (int z = 0; z < _count; z++)
            {
                _cells[x, z] = new Cell(_origin + new Vector3((x + 0.5f) * cellSize, 0f, (z + 0.5f) * cellSize));
            }
        }
    }

    /// <summary>
    /// A cell is free when it exists and is empty or already held by this item.
    /// </summary>
    public bool IsCellAvailable(Cell cell, Item item)
    {
        return cell != null && (cell.Item == null || cell.Item == item);
    }

    /// <summary>
    /// For each pivot (an offset from pos) the cell under it; null where it falls off the grid.
    /// The grid belongs to one castle, so the team needs no further check.
    /// </summary>
    public List<Cell> GetNearestCell(List<Vector3> pivots, Vector3 pos, int team)
    {
        var cells = new List<Cell>();
        foreach (var pivot in pivots)
        {
            var point = pos + pivot - _origin;
            int x = Mathf.FloorToInt(point.x / _cellSize);
            int z = Mathf.FloorToInt(point.z / _cellSize);
            cells.Add(x >= 0 && z >= 0 && x < _count && z < _count ? _cells[x, z] : null);
        }

        return cells;
    }
}
