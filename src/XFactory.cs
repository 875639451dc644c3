using UnityEngine;

/// <summary>
/// Turns a spawned unit object into the unit a declaration describes.
/// </summary>
public class XFactory : Singleton<XFactory>
{
    /// <summary>
    /// Copies the declaration onto the unit's synced stats. A unit that is new to its type
    /// (isNew) also starts at full health of that type.
    /// </summary>
    public void Assign(GameObject unit, XUnit declaration, bool isNew = false)
    {
        var minion = unit.GetComponent<Minion>();
        if (minion == null || declaration == null)
        {
            return;
        }

        minion.SetData(declaration);

        if (isNew)
        {
            minion.NetworkMaxHealth = declaration.Health;
        }
    }
}
