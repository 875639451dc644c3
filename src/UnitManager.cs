/*
 * Spawns minion units on each team's waypoints on the server and moves them forward. Dummies start
 * on the waypoints. The one on the team's Wear waypoint gets a real type and equipment. When it
 * falls, the rest step forward and a single new dummy appears at the first waypoint. Siege weapons
 * come from a coroutine after a real-time delay, and all coroutines stop when the game ends.
 */
using DG.Tweening;
using JallaRia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitManager : Singleton<UnitManager>
{
    public GameObject UnitRef;
    public GameObject SiegeWeaponRef;
    public List<GameObject> Dummies;
    /// <summary>
    /// Used only to give each dummy a unique name, such as Dummy3 on the third call.
    /// </summary>
    int _dummyNo = 0;
    void Start()
    {
        Dummies = new List<GameObject>();
        EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, OnGameEnded);
    }
    /// <summary>
    /// Spawns one dummy on every waypoint except Exit ones, in list order.
    /// </summary>
    public void CreateDefaults(List<XWaypoint> Waypoints, int team)
    {
        var realWaypoints = Waypoints.Where(x => x.Type != WaypointType.Exit).ToList();
        for (int i = 0; i < realWaypoints.Count; i++)
        {
            CreateUnit(team, realWaypoints[i]);
        }
    }
    /// <summary>
    /// Stops every coroutine on this component, so a siege weapon still in production never spawns
    /// or leaves its queue.
    /// </summary>
    void OnGameEnded(int team)
    {
        StopAllCoroutines();
    }
    /// <summary>
    /// Links the dummy and the waypoint both ways. It sets the team layer and targets the other
    /// team, so team 0 targets TeamLayers[1] and any other team targets TeamLayers[0]. Mirror spawn
    /// runs last, after every field is set.
    /// </summary>
    public void CreateUnit(int team, XWaypoint waypoint)
    {
        _dummyNo++;
        var dummy = Instantiate(UnitRef);
        dummy.transform.position = new Vector3(waypoint.transform.position.x, waypoint.transform.position.y,
            waypoint.transform.position.z);
        dummy.GetComponent<Unit>().Helper.Waypoint = waypoint;
        dummy.layer = JallaRia.Utils.ToLayer(SettingsHelper.Instance.TeamLayers[team]);
        dummy.GetComponent<Unit>().TargetLayer = SettingsHelper.Instance.TeamLayers[team == 0 ? 1 : 0];
        dummy.name = "Dummy" + _dummyNo.ToString();
        dummy.GetComponent<Minion>().NetworkTeam = team;
        dummy.GetComponent<Minion>().NetworkType = UnitTypes.Dummy;
        dummy.transform.LookAt(Vector3.forward);
        waypoint.Unit = dummy;
        Dummies.Add(dummy);
        Mirror.NetworkServer.Spawn(dummy);
    }
    /// <summary>
    /// Only the unit on this team's Wear waypoint is affected. It leaves Dummies, and only if it is
    /// still a Dummy does it get its type. Infantry, Archer and Cavalry then also receive their
    /// scenario declaration through XFactory.
    /// </summary>
    public void AssignType(UnitTypes type, int team, List<XWaypoint> Waypoints)
    {
        var dummy = Waypoints.FirstOrDefault(x => x.Type == WaypointType.Wear && x.Team == team).Unit;
        if (dummy == null)
            return;
        if (Dummies.Contains(dummy))
            Dummies.Remove(dummy);
        var unit = dummy.GetComponent<Unit>();
        if (unit.Type != UnitTypes.Dummy)
            return;
        unit.Helper.AssignType(type, team);
        var unitScript = dummy.GetComponent<Minion>();
        Waypoints.FirstOrDefault(x => x.Team == team && x.Type == WaypointType.Wear).Unit = dummy;
        if (type == UnitTypes.Infantry)
        {
            var infantryDecleration = GameScenario.GetMinionDecleration(UnitTypes.Infantry, team);
            XFactory.Instance.Assign(dummy, infantryDecleration, true);
        }
        else if (type == UnitTypes.Archer)
        {
            var archerDecleration = GameScenario.GetMinionDecleration(UnitTypes.Archer, team);
            XFactory.Instance.Assign(dummy, archerDecleration, true);
        }
        else if (type == UnitTypes.Cavalry)
        {
            var cavalryDecleration = GameScenario.GetMinionDecleration(UnitTypes.Cavalry, team);
            XFactory.Instance.Assign(dummy, cavalryDecleration, true);
        }
    }
    public void StartProducingSiegeWeapon(int team, CastleObject co, bool isCpu = false, int level = -1)
    {
        StartCoroutine(CreateSiegeWeapon(team, co, isCpu, -1));
    }
    /// <summary>
    /// Reads the production time from the object's current upgrade level and waits that many real
    /// seconds, which game time scaling does not stretch. The weapon then spawns at the team's
    /// Tent.
    /// </summary>
    IEnumerator CreateSiegeWeapon(int team, CastleObject co, bool isCpu = false, int level = -1)
    {
        var productionTime = GameScenario.GetObjectDecleration(co.Type, team).Upgrades[co.Level].InteractionTime;
        if (!isCpu)
            co.ShowProduceBar(ProductionType.Building, productionTime, co.AssetId);
        yield return new WaitForSecondsRealtime(productionTime);
        var siegeWeapon = Instantiate(SiegeWeaponRef);
        var siegeWeaponSpawn = TeamHelper.GetCastleObject(XItemTypes.Tent, team).transform.position;
        siegeWeapon.GetComponent<Unit>().NetworkTeam = team;
        siegeWeapon.layer = JallaRia.Utils.ToLayer(SettingsHelper.Instance.TeamLayers[team]);
        siegeWeapon.GetComponent<Unit>().TargetLayer = SettingsHelper.Instance.TeamLayers[team == 0 ? 1 : 0];
        siegeWeapon.transform.position = siegeWeaponSpawn;
        siegeWeapon.transform.LookAt(Vector3.forward);
        var siegeDecleration = GameScenario.GetMinionDecleration(UnitTypes.SiegeWeapon, team);
        // -1 means take the producing object's level, so an object at level 2 yields a level 2
        // siege weapon.
        if (level == -1)
        {
            siegeDecleration.Level = co.Level;
        }
        else
        {
            siegeDecleration.Level = level;
        }
        Mirror.NetworkServer.Spawn(siegeWeapon);
        XFactory.Instance.Assign(siegeWeapon, siegeDecleration, true);
        UnitQueueHelper.Instance.RemoveSiegeWeaponQueue(team);
    }
    /// <summary>
    /// Moves each unit of this team that is not on a Wear or Exit waypoint one stop forward,
    /// walking the filtered list from its end to its start.
    /// </summary>
    public void Arrange(int team, List<XWaypoint> Waypoints)
    {
        var sortedWaypoints = Waypoints.Where(x => x.Type != WaypointType.Wear && x.Team == team && x.Type != WaypointType.Exit).ToList();
        bool next = false;
        for (int i = sortedWaypoints.Count - 1; i > -1; i--)
        {
            // Uses Order + 1 as an index into the full list, so list positions must match Order
            // values for this to pick the next stop.
            var nextWaypoint = Waypoints[sortedWaypoints[i].Order + 1];
            try
            {
                if (sortedWaypoints[i].Unit != null)
                    sortedWaypoints[i].Unit.GetComponent<Unit>().Helper.GoToWaypoint(nextWaypoint, () =>
                    {
                        // next is shared by every callback of this call, so only the first unit to
                        // arrive spawns a dummy at Waypoints[0]. With three units moving, one
                        // dummy is added.
                        if (!next)
                        {
                            next = true;
                            CreateUnit(team, Waypoints[0]);
                        }
                    });
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
    /// <summary>
    /// Drops the unit on the castle's first Wear waypoint and calls Arrange two seconds later.
    /// onSuccess runs at once rather than after Arrange, and not at all when that waypoint has no
    /// unit.
    /// </summary>
    public void Fall(int team, Action onSuccess = null)
    {
        var castle = TeamHelper.GetCastle(team);
        var Waypoints = castle.Waypoints;
        var waypoint = Waypoints.FirstOrDefault(x=> x.Type == WaypointType.Wear);
        if (waypoint.Unit != null)
        {
            waypoint.Unit.GetComponent<Unit>().Fall();
            waypoint.Unit = null;
            DOVirtual.DelayedCall(2, () =>
            {
                Arrange(team, Waypoints);
            });
            onSuccess?.Invoke();
        }
    }
    /// <summary>
    /// For every Unit in the scene, serializes its id, type and a copy of its equipment list, then
    /// passes that JSON with the target connection to the unit's EquiptItem.
    /// </summary>
    public void SendEquipmentsToPlayer(Mirror.NetworkConnectionToClient cnn, Player player)
    {
        var units = FindObjectsOfType<Unit>();
        foreach (var unit in units)
        {
            var minionData = new MinionData();
            minionData.UnitId = unit.UnitID;
            minionData.Type = unit.Type;
            minionData.Equipments = unit.Equipments.ToList();
            unit.EquiptItem(cnn, Newtonsoft.Json.JsonConvert.SerializeObject(minionData));
        }
    }
}
