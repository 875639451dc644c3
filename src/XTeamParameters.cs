/*
 * Serializable data for team-level stats and castle setup, sent as network messages where marked.
 * XModifier holds float stat adjustments. XCastleObject ties an item type to its goods and to
 * lists of positions and rotations. XEquipment pairs an item type with a level.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class XModifier : NetworkMessage
{
    [field: SerializeField] public float Health { get; set; }
    [field: SerializeField] public float MoveSpeed { get; set; }
    [field: SerializeField] public float InteractionTime { get; set; }
    [field: SerializeField] public float Capacity { get; set; }
    [field: SerializeField] public float AttackSpeed { get; set; }
    [field: SerializeField] public float Damage { get; set; }
    [field: SerializeField] public float Range { get; set; }
    [field: SerializeField] public float PowerUp { get; set; }
    [field: SerializeField] public float Price { get; set; }
    [field: SerializeField] public float UpgradeCost { get; set; }
    [field: SerializeField] public float PassiveIncome { get; set; }
}
[Serializable]
public class XCastleObject
{
    [field: SerializeField] public XItemTypes ObjectType { get; set; }
    [field: SerializeField] public List<XItemTypes> Goods { get; set; }
    /// <summary>
    /// Positions and Rotations are separate lists, and nothing here keeps their lengths equal.
    /// </summary>
    [field: SerializeField] public List<Position> Positions { get; set; }
    [field: SerializeField] public List<Position> Rotations { get; set; }
}

[Serializable]
public class XEquipment : NetworkMessage
{
    [SerializeField] public XItemTypes Type;
    [SerializeField] public int Level;

    public XEquipment Clone()
    {
        // Both fields are value types, so the clone is fully independent.
        return (XEquipment)this.MemberwiseClone();
    }
}
