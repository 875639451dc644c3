/*
 * Pairs a castle object with a count and a team number.
 */
using Newtonsoft.Json;

public class ItemObjectCountAction
{
    [UnityEngine.SerializeField]
    public CastleObject Co;
    [UnityEngine.SerializeField]
    public int Count;
    [UnityEngine.SerializeField]
    public int Team;
    public ItemObjectCountAction(CastleObject co, int count, int team)
    {
        Co = co;
        Count = count;
        Team = team;
    }
    /// <summary>
    /// Resolves the object id through COHelper.Get before building the action, so callers pass ids
    /// rather than objects.
    /// </summary>
    public static ItemObjectCountAction Create(string objectId, int count, int team)
    {
        return new ItemObjectCountAction(COHelper.Get(objectId), count, team);
    }
}
