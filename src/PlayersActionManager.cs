/*
 * Payloads for one player interaction, one tutorial step action and one movement step.
 * PlayerAction and TutorialAction resolve their castle object from an id through COHelper.Get in
 * Create, and they store it with item, team and player details. PlayerAction has two constructor
 * paths: one records another player's id, and the other records a cancel flag.
 */
using DG.Tweening;
using JallaRia;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

public class PlayerAction
{
    [SerializeField]
    public CastleObject Co;
    [SerializeField]
    public XItem Po;
    [SerializeField]
    public string PlayerId;
    [SerializeField]
    public int Team;
    [SerializeField]
    public string OtherPlayerID;
    [SerializeField]
    public UnitTypes UnitType;
    [SerializeField]
    public bool IsCancel;
    /// <summary>
    /// Leaves IsCancel false; when called directly without it, otherPlayerID becomes an empty
    /// string.
    /// </summary>
    public PlayerAction(CastleObject co, XItem po, string playerId, int team, string otherPlayerID = "")
    {
        Co = co;
        Po = po;
        PlayerId = playerId;
        Team = team;
        OtherPlayerID = otherPlayerID;
    }

    public PlayerAction(CastleObject co, XItem po, string playerId, int team, bool isCancel)
    {
        Co = co;
        Po = po;
        PlayerId = playerId;
        Team = team;
        IsCancel = isCancel;
    }
    /// <summary>
    /// Here otherPlayerID defaults to null rather than the constructor's empty string, and that
    /// null is passed on, so an omitted id arrives as null through Create.
    /// </summary>
    public static PlayerAction Create(string objectId, XItem po, string playerId, int team, string otherPlayerID = null)
    {
        return new PlayerAction(COHelper.Get(objectId), po, playerId, team, otherPlayerID);
    }
    /// <summary>
    /// Cancel variant; OtherPlayerID stays null.
    /// </summary>
    public static PlayerAction Create(string objectId, XItem po, string playerId, int team, bool isCancel)
    {
        return new PlayerAction(COHelper.Get(objectId), po, playerId, team, isCancel);
    }
}
public class TutorialAction
{
    [SerializeField]
    public InteractionType It;
    [SerializeField]
    public CastleObject Co;
    [SerializeField]
    public XItem Po;
    [SerializeField]
    public UnitTypes UnitType;
    /// <summary>
    /// UnitType defaults to Unsetted and Po to null for steps that involve neither.
    /// </summary>
    public TutorialAction(InteractionType it, CastleObject co, XItem po = null, UnitTypes unit = UnitTypes.Unsetted)
    {
        It = it;
        Co = co;
        Po = po;
        UnitType = unit;
    }
    public static TutorialAction Create(InteractionType it, string objectId, XItem po = null, UnitTypes unit = UnitTypes.Unsetted)
    {
        var co = COHelper.Get(objectId);
        return new TutorialAction(it, co, po, unit);
    }
}
public class PlayerMovement
{
    [SerializeField]
    public string PlayerId;
    [SerializeField]
    public int Team;
    [SerializeField]
    public MoveDirection movement;
    public PlayerMovement(string playerId, int team, MoveDirection direction)
    {
        PlayerId = playerId;
        Team = team;
        movement = direction;
    }
}
