using System;

/// <summary>
/// Multipliers a piece of equipment of one type gives a unit at one level.
/// </summary>
[Serializable]
public class XLevelProperties
{
    public XItemTypes Type;
    public float Health = 1;
    public float Damage = 1;
    public float AttackSpeed = 1;
    public float Range = 1;
    public float MoveSpeed = 1;
}
