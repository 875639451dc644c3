/*
 * Finds scene objects by team or player ID by scanning every loaded instance of a type with
 * FindObjectsOfType, so each call searches the scene. Methods without a team argument use the team
 * of the local player's server-side Player stored in CPlayerHelper, which must be set before they
 * are called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CTeamHelper : Singleton<CTeamHelper> {
    public static Castle GetTeamCastle(int team) {
        return FindObjectsOfType<Castle>().FirstOrDefault(x => x != null && x.Team == team);
    }

    public static Player GetPlayer(string playerId) {
        return FindObjectsOfType<Player>().FirstOrDefault(x => x != null && x.PlayerId == playerId);
    }

    public static List<Player> GetPlayers() {
        var _team = Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team;
        return FindObjectsOfType<Player>().Where(x => x != null && x.Team == _team).ToList();
    }

    public static CharacterControl GetCharacter(string playerId) {
        // Matches the player ID only among characters whose Player is on the local player's team.
        return FindObjectsOfType<CharacterControl>().FirstOrDefault(x => x != null && x.Player != null && x.Player.PlayerId == playerId && x.Player.Team == Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team);
    }

    public static Transform GetFirstMinion() {
        // Takes the first waypoint of type Wear in the local team's castle; that castle and such a
        // waypoint must exist before .transform is read.
        return GetTeamCastle(Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team).Waypoints.FirstOrDefault(x => x.Type == WaypointType.Wear)
            .transform;
    }

    public static CastleWall GetCastleWall() {
        // Returns the first wall under the castle's walls container that is flagged ForTutorial.
        return GetTeamCastle(Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team).WallsContainer.GetComponentsInChildren<CastleWall>().FirstOrDefault(x => x.ForTutorial);
    }
    
    public static CastleObject GetCastleObject(int team, XItemTypes type) {
        return FindObjectsOfType<CastleObject>().FirstOrDefault(x => x != null && x.Type == type && x.Team == team);
    }
    
    public static CastleObject GetCastleObject(int team, XItemTypes type, XItemTypes storedObject) {
        // Matches only when at least one stored entry's Value has the requested type.
        return FindObjectsOfType<CastleObject>().FirstOrDefault(x => x != null && x.Type == type && x.Team == team && x.StoredObjects.Where(a=> a.Value.Type == storedObject).Count() > 0);
    }
}
