using System;
using System.Collections.Generic;

/// <summary>
/// Declaration of a minion type or the siege weapon: base stats, price, the equipment it needs and
/// the stat multipliers per equipment level.
/// </summary>
[Serializable]
public class XUnit
{
    public UnitTypes Type;
    public int Level;
    public float Price;
    public float Health;
    public float Damage;
    public float AttackSpeed;
    public float AttackAnimationTime;
    public float Range;
    public float MoveSpeed;
    public float ViewRadius;
    public float AgentRadius;
    /// <summary>
    /// Seconds the unit takes to walk out of the castle.
    /// </summary>
    public float DummyMoveSpeed;
    public List<XItemTypes> RequiredEquipments = new List<XItemTypes>();
    /// <summary>
    /// Indexed by equipment level (siege weapons: by their own level).
    /// </summary>
    public List<XUnitLevel> Levels = new List<XUnitLevel>();
    public XUI UI = new XUI();

    /// <summary>
    /// A copy whose stats can be rescaled per team; the equipment and level lists are shared.
    /// </summary>
    public XUnit Clone()
    {
        return (XUnit)MemberwiseClone();
    }
}
