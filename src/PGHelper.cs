/*
 * Finds an item object by asset id or by type, searching the whole scene on every call. Both
 * lookups scan each CastleObject's StoredObjects. The asset-id lookup then also checks each
 * GamePlayer's HeldGood, and a match there replaces any stored match. Returns null when nothing
 * matches.
 */
using System.Linq;
using UnityEngine;

public class PGHelper : Singleton<PGHelper>
{
    public XItem Get(string assetId) 
    { 
        var co = GameObject.FindObjectsOfType<CastleObject>(); 
        XItem pg = null;
        foreach (var castleObject in co)
        {
            // FirstOrDefault over the key/value pairs gives a default pair when no key matches,
            // and its null Value lets the loop go on.
            pg = castleObject.StoredObjects.FirstOrDefault(x => x.Key == assetId).Value;
            if (pg != null) break;
        }

        var players = GameObject.FindObjectsOfType<GamePlayer>();
        foreach (var player in players)
        {
            if (player.HeldGood != null && player.HeldGood.AssetId == assetId)
            {
                pg = player.HeldGood;
                break;
            }
        }
        
        return pg;
    }

    public XItem Get(XItemTypes type)
    {
        var co = GameObject.FindObjectsOfType<CastleObject>();
        XItem pg = null;
        foreach (var castleObject in co)
        {
            pg = castleObject.StoredObjects.FirstOrDefault(x => x.Value.Type == type).Value;
            if (pg != null) break;
        }
        return pg;
    }
}
