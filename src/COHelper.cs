using System.Linq;
using UnityEngine;

/// <summary>
/// Finds a castle object by its network asset id, or by team and item type. Like the other scene
/// lookups it scans every CastleObject, so avoid calling it per frame.
/// </summary>
public static class COHelper
{
    /// <summary>
    /// Null or an unknown id gives null.
    /// </summary>
    public static CastleObject Get(string assetId)
    {
        if (string.IsNullOrEmpty(assetId))
        {
            return null;
        }

        return Object.FindObjectsOfType<CastleObject>().FirstOrDefault(x => x != null && x.AssetId == assetId);
    }

    public static CastleObject Get(int team, XItemTypes type)
    {
        return CTeamHelper.GetCastleObject(team, type);
    }
}
