/*
 * Network-message data for an item's upgrade values and for a slot's placement, each with a
 * shallow Clone.
 */
using Mirror;
using System;
using UnityEngine;
[Serializable]
public class XItemUpgrades : NetworkMessage
{
    [field: SerializeField] public float Price { get; set; }
    [field: SerializeField] public float UpgradeCost { get; set; }
    [field: SerializeField] public int Capacity { get; set; }
    [field: SerializeField] public float InteractionTime { get; set; }
    [field: SerializeField] public float BurnTime { get; set; }
    [field: SerializeField] public float Damage { get; set; }

    public XItemUpgrades Clone()
    {
        // Every property is a value type, so the copy is independent of the original.
        return (XItemUpgrades)this.MemberwiseClone();
    }
}

[Serializable]
public class XItemSlot : NetworkMessage
{
    [field: SerializeField] public Position Position { get; set; }
    [field: SerializeField] public Position Rotation { get; set; }
    /// <summary>
    /// MemberwiseClone copies the Position references, so the clone and the original share the same
    /// Position objects and a coordinate change shows in both.
    /// </summary>
    public XItemSlot Clone()
    {
        return (XItemSlot)this.MemberwiseClone();
    }
}
