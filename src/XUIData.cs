/*
 * Per-player stat templates and booster values, sent as network messages. XGamePlayer.Clone copies
 * the booster deeply but shares the Xui reference. Booster.Set clones the Boost taken from the
 * player returned by GameScenario.GetPlayer.
 */
using Mirror;
using System;
using UnityEngine;
[Serializable]
public class XGamePlayer : NetworkMessage
{
    [SerializeField] public PlayerType Type;
    [SerializeField] public float Health;
    [SerializeField] public float MoveSpeed;
    [SerializeField] public float RotationSpeed;
    [SerializeField] public float HealInterval;
    [SerializeField] public float HealAmount;
    [SerializeField] public XBooster Boost;
    [SerializeField] public XUI Xui;

    public XGamePlayer Clone()
    {
        // MemberwiseClone alone would share Boost, so it is replaced with its own copy; Xui stays
        // shared, and Boost must be non-null here.
        var xClone =(XGamePlayer)this.MemberwiseClone();
        xClone.Boost = Boost.Clone();
        return xClone;
    }
}

[Serializable]
public class XBooster : NetworkMessage
{
    /// <summary>
    /// BoostRange is the sphere radius Booster searches and draws; the whole object is passed to
    /// Minion.Boost.
    /// </summary>
    [SerializeField] public float BoostRange;
    [SerializeField] public float Damage;
    [SerializeField] public float AttackSpeed;
    [SerializeField] public float Range;
    [SerializeField] public float MoveSpeed;


    public XBooster Clone()
    {
        return (XBooster)this.MemberwiseClone();
    }
}
