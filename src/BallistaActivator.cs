/*
 * Fires the team's ballista on the server. Fire finds the team's Ballista castle object, spawns an
 * arrow 1.5 units above it, has BallistaBeizer build a path to the target and tweens the arrow
 * along that path over 1.5 s, turning it at each waypoint. When the tween ends, CheckEnemy damages
 * targets within Radius by the upgrade's Damage and credits the team commander's achievement for
 * kills. The arrow is destroyed 0.1 s later, and only one flies at a time.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JallaRia;
using UnityEngine;

public class BallistaActivator : MonoBehaviour
{
    public int Team;
    public GameObject ArrowRef;
    public Transform SpearRef;
    public BallistaBeizer Trajectory;
    public GameObject CurrentArrow;
    public LayerMask TargetLayer;
    public float Radius;

    [SerializeField]
    List<Vector3> _currentPath;


    public void Fire(Vector3 target)
    {
        if (CurrentArrow != null) return;
        // SpearRef is replaced on every shot, so Fire never uses the value set in the inspector.
        SpearRef = FindObjectsOfType<CastleObject>().FirstOrDefault(x => x.Team == Team && x.Type == XItemTypes.Ballista).transform;
        var point = new Vector3(SpearRef.position.x, (SpearRef.position.y + 1.5f), SpearRef.position.z);
        Trajectory = this.GetComponent<BallistaBeizer>();
        CurrentArrow = Instantiate(ArrowRef);
        CurrentArrow.transform.position = point;
        Trajectory.Activate(point, target);
        NetworkServer.Spawn(CurrentArrow);
        // The path is copied so that OnWayPointChange indexes the same points the tween follows.
        _currentPath = new List<Vector3>(Trajectory.Path);
        CurrentArrow.transform.DOPath(_currentPath.ToArray(), 1.5f, PathType.Linear, PathMode.Full3D, resolution: 10).SetEase(Ease.Linear).OnWaypointChange(OnWayPointChange).OnComplete(() =>
        {
            CheckEnemy(CurrentArrow.transform);
            // The arrow is destroyed 0.1 s after the damage check, and clearing it lets Fire run
            // again.
            DOVirtual.DelayedCall(0.1f, () =>
            {
                NetworkServer.Destroy(CurrentArrow);
                CurrentArrow = null;
            });
        });
    }

    private void CheckEnemy(Transform t)
    {
        // Only colliders on the target layer count, and each object name is kept once, so a unit
        // with several colliders is damaged only once. A player of the other team counts too: in one
        // process the client's own copy of it (on its role layer) is the server's object.
        List<Collider> allRes = Physics.OverlapSphere(t.position, Radius).Where(x => x.gameObject.layer == TargetLayer.ToLayer() || x.GetComponent<Player>()?.Team == (Team == 0 ? 1 : 0)).OrderBy(x => Vector3.Distance(x.transform.position, this.transform.position)).ToArray().OrderBy(x => x.gameObject.name).GroupBy(x => x.gameObject.name).Select(x => x.FirstOrDefault()).ToList();
        for (int i = 0; i < allRes.Count; i++)
        {
            var dmg = allRes[i].GetComponent<Damageable>();
            if (dmg != null)
            {
                XItem objectDecleration = GameScenario.GetObjectDecleration(XItemTypes.Ballista, Team);
                var ballCastleObj = FindObjectsOfType<CastleObject>().FirstOrDefault(x => x.Type == XItemTypes.Ballista && x.Team == Team);
                // Damage is taken from Upgrades[level].Damage for the team's Ballista castle
                // object.
                dmg.TakeDamageAction(objectDecleration.Upgrades[ballCastleObj.Level].Damage, true);
                // A unit at zero health or below after this hit counts as a kill toward the
                // commander's ballista achievement.
                if (dmg.unit != null && dmg.unit.Health <= 0)
                {
                    var player = TeamHelper.GetPlayer(Team, PlayerType.Commander);
                    if (player != null) Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.Kill_100_minion_with_ballista, Team, player.SteamId);
                }
            }
        }
    }

    private void OnWayPointChange(int index)
    {
        // The last waypoint is skipped; on a 10-point path, indexes 0 to 8 turn the arrow and
        // index 9 leaves it as it is.
        if (_currentPath.Count - 1 > index)
            CurrentArrow.transform.LookAt(_currentPath[index]);
    }


}
