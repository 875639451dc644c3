using UnityEngine;

/// <summary>
/// One square of a castle's floor grid; it remembers which Item stands on it.
/// </summary>
public class Cell
{
    public Vector3 Center;
    public Item Item;

    public Cell(Vector3 center)
    {
        Center = center;
    }

    public void FillCell(Item item)
    {
        Item = item;
    }

    public void EmptyCell()
    {
        Item = null;
    }
}
