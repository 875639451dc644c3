/*
 * Drives a unit's dummy stage: it collects equipment items, recomputes the unit's networked stats
 * from the team's game scenario, and tweens the unit out of the castle once it is fully equipped.
 * Wear is the entry point: CheckEquipment accepts or refuses an item, AddEquipment stores it and
 * calls Set, and CheckUnitIsReady decides whether Exit runs. GoToWaypoint moves a unit up the
 * waiting line, freeing and claiming XWaypoint slots, and SiegeWeaponLeave is a separate exit path
 * for siege weapons. Awake must run before any of these, since all of them read the cached Unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Mirror;

public class DummyEvents : MonoBehaviour
{
    public XWaypoint Waypoint;
    private Unit _unit;
    /// <summary>
    /// Counts each team's cavalry exits in a row, across its units. Any other unit type resets it
    /// to zero.
    /// </summary>
    private static readonly int[] cavalaryCount = new int[2];

    private void Awake()
    {
        // Cached once; every other method dereferences it, so the object needs a Unit component.
        _unit = GetComponent<Unit>();
    }

    public void AddEquipment(XEquipment equipment)
    {
        // Stats are recomputed from the whole list, so the item is stored before Set runs.
        _unit.Equipments.Add(equipment);
        Set();
        _unit.EquiptItem(equipment);
    }

    public void Exit(Action onComplete)
    {
        List<XWaypoint> waypoints = TeamHelper.GetCastle(_unit.Team).Waypoints;
        // Both lookups return null if the castle has no waypoint of that team and type, and the
        // dereferences below then throw.
        var exitWaypoint = waypoints.FirstOrDefault(x => x.Team == _unit.Team && x.Type == WaypointType.Exit);
        var wearWaypoint = waypoints.FirstOrDefault(x => x.Team == _unit.Team && x.Type == WaypointType.Wear);
        // The Wear slot is released as soon as the exit starts, not when the tween ends, so the
        // next unit can be arranged into it.
        wearWaypoint.Unit = null;
        wearWaypoint.IsEmpty = true;
        var v3 = exitWaypoint.transform.position;
        // Keeps the unit's own height so the move stays level.
        var endVector = new Vector3(v3.x, transform.position.y, v3.z);

        // Counted when the exit starts, before the tween has run.
        CheckAchievement(_unit.Type, _unit.Team);

        // DummyMoveSpeed is used as the tween's duration in seconds, not as a speed.
        transform.DOLocalMove(endVector, _unit.DummyMoveSpeed)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                _unit.SetState(UnitState.Marching);
                _unit.InWarZone = true;
                // Set runs again once the unit is in the war zone, rebuilding the stats from the
                // same equipment.
                Set();
                onComplete();
            });
    }

    /// <summary>
    /// Example for one team: Cavalry, Cavalry, Cavalry reaches 3 and grants the streak achievement
    /// to every player of that team; a fourth cavalry makes 4 and grants nothing, and an Archer
    /// resets the count to 0. The team value indexes a two-slot array, so it must be 0 or 1.
    /// </summary>
    void CheckAchievement(UnitTypes type, int team)
    {
        if (type == UnitTypes.Cavalry)
        {
            cavalaryCount[team]++;
        }
        else
        {
            cavalaryCount[team] = 0;
        }

        if (cavalaryCount[team] == 3)
        {

            var players = TeamHelper.GetPlayers(team);
            foreach (var item in players)
            {
                Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Create_3_cavalaries_in_a_row, team, item.SteamId);
            }
        }

        // Runs for every exit, whatever the unit type.
        Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.Produce_500_minion, team);

    }

    public void SiegeWeaponLeave(Action onComplete)
    {
        var spawnObj = GameObject.FindGameObjectWithTag("Team" + _unit.Team);
        var v3_tent = TeamHelper.GetCastleObject(XItemTypes.Tent, _unit.Team).transform.position;

        // Unlike Exit, these waypoints come from a scene-wide search rather than the castle's
        // list.
        var v3_siege = UnityEngine.Object.FindObjectsOfType<XWaypoint>().FirstOrDefault(x => x.Team == _unit.Team && x.Type == WaypointType.SiegeWeapon).transform.position;
        var v3_last = UnityEngine.Object.FindObjectsOfType<XWaypoint>().FirstOrDefault(x => x.Team == _unit.Team && x.Type == WaypointType.Exit).transform.position;

        var waypoints = new List<Vector3>();
        waypoints.Add(v3_tent);
        waypoints.Add(v3_siege);
        waypoints.Add(v3_last);

        // A Catmull-Rom curve through tent, siege point and exit, with the object turned to look
        // slightly ahead along it; the Wear slot is not touched here.
        transform.DOPath(waypoints.ToArray(), _unit.DummyMoveSpeed, PathType.CatmullRom, PathMode.Full3D)
             .SetLookAt(0.1f)
            .SetEase(Ease.Linear).OnComplete(() => {
                _unit.SetState(UnitState.Marching);
                _unit.InWarZone = true;
                Set();
                onComplete();
            });
    }

    /// <summary>
    /// Stats are the base XUnit values times the product of each equipment's level properties for
    /// the matching item type. Example: base Health 100 with two items whose Health factors are 1.2
    /// and 1.5 gives 100 × 1.2 × 1.5 = 180. Siege weapons instead use the first property of their
    /// own level.
    /// </summary>
    void Set()
    {
        XUnitLevel decleration = null;
        XUnit minion = null;
        float health_multiplier = 1, damage_multiplier = 1, attack_multiplier = 1, range_multiplier = 1, ms_multiplier = 1;
        if (_unit.Type == UnitTypes.SiegeWeapon)
        {
            minion = Singleton<GameScenario>.Instance.Game.SiegeWeapon;
            decleration = Singleton<GameScenario>.Instance.Game.SiegeWeapon.Levels[_unit.Level];
            XLevelProperties properties = decleration.Properties.FirstOrDefault();
            health_multiplier *= properties.Health;
            damage_multiplier *= properties.Damage;
            attack_multiplier *= properties.AttackSpeed;
            range_multiplier *= properties.Range;
            ms_multiplier *= properties.MoveSpeed;
        }
        else
        {
            // minion is only assigned inside this loop, so a non-siege unit needs at least one
            // equipment before Set runs, or the assignments below throw on a null minion.
            foreach (var item in _unit.Equipments)
            {
                if (_unit.Type == UnitTypes.Infantry)
                {
                    minion = Singleton<GameScenario>.Instance.Game.Infantry;
                    decleration = Singleton<GameScenario>.Instance.Game.Infantry.Levels[item.Level];
                }

                else if (_unit.Type == UnitTypes.Archer)
                {
                    minion = Singleton<GameScenario>.Instance.Game.Archer;
                    decleration = Singleton<GameScenario>.Instance.Game.Archer.Levels[item.Level];
                }

                else if (_unit.Type == UnitTypes.Cavalry)
                {
                    minion = Singleton<GameScenario>.Instance.Game.Cavalary;
                    decleration = Singleton<GameScenario>.Instance.Game.Cavalary.Levels[item.Level];
                }

                else if (_unit.Type == UnitTypes.SiegeWeapon)
                {
                    minion = Singleton<GameScenario>.Instance.Game.SiegeWeapon;
                    decleration = Singleton<GameScenario>.Instance.Game.SiegeWeapon.Levels[item.Level];
                }

                // Each item takes the property entry for its own type from the declaration of the
                // item's level.
                XLevelProperties xLevelProp = decleration.Properties.FirstOrDefault(x => x.Type == item.Type);

                health_multiplier *= xLevelProp.Health;
                damage_multiplier *= xLevelProp.Damage;
                attack_multiplier *= xLevelProp.AttackSpeed;
                range_multiplier *= xLevelProp.Range;
                ms_multiplier *= xLevelProp.MoveSpeed;
            }
        }

        _unit.NetworkHealth = minion.Health * health_multiplier;
        // Read after the NetworkHealth assignment, so max health equals the freshly computed
        // health and each Set also restores full health.
        _unit.NetworkMaxHealth = _unit.Health;
        _unit.NetworkDamage = minion.Damage * damage_multiplier;
        _unit.NetworkAttackSpeed = minion.AttackSpeed * attack_multiplier;
        _unit.NetworkRange = minion.Range * range_multiplier;
        _unit.NetworkSpeed = minion.MoveSpeed * ms_multiplier;
    }

    public bool CheckUnitIsReady()
    {

        // Only counts are compared; for items added through Wear, CheckEquipment refuses
        // duplicates and types outside the required list, so an equal count means every required
        // item is worn. Example: an Archer needing 3 items becomes ready on the third accepted
        // one.
        if (_unit.Type == UnitTypes.Infantry) 
            return Singleton<GameScenario>.Instance.Game.Infantry.RequiredEquipments.Count <= _unit.Equipments.Count;
        if (_unit.Type == UnitTypes.Archer)
            return Singleton<GameScenario>.Instance.Game.Archer.RequiredEquipments.Count <= _unit.Equipments.Count;
        if (_unit.Type == UnitTypes.Cavalry)
            return Singleton<GameScenario>.Instance.Game.Cavalary.RequiredEquipments.Count <= _unit.Equipments.Count;
        if (_unit.Type == UnitTypes.SiegeWeapon)
            return Singleton<GameScenario>.Instance.Game.SiegeWeapon.RequiredEquipments.Count <= _unit.Equipments.Count;

        // Any other unit type is never ready.
        return false;

    }

    public bool CheckEquipment(XItemTypes type)
    {
        // A type already worn is refused first, so Wear adds each type at most once.
        if (_unit.Equipments.Count(x => x.Type == type) > 0)
            return false;

        else if (_unit.Type == UnitTypes.Infantry)
            return Singleton<GameScenario>.Instance.Game.Infantry.RequiredEquipments.Contains(type);
        else if (_unit.Type == UnitTypes.Archer)
            return Singleton<GameScenario>.Instance.Game.Archer.RequiredEquipments.Contains(type);
        else if (_unit.Type == UnitTypes.Cavalry)
            return Singleton<GameScenario>.Instance.Game.Cavalary.RequiredEquipments.Contains(type);

        // Siege weapons and any other type fall through here, so Wear never equips them.
        return false;
    }

    /// <summary>
    /// onSuccess fires for every accepted item, ready or not; onWrongWear only for refused ones.
    /// </summary>
    public void Wear(XItemTypes type, int level, Action onSuccess, Action onWrongWear = null)
    {
        if (CheckEquipment(type))
        {
            XEquipment item = new XEquipment();
            item.Type = type;
            item.Level = level;
            AddEquipment(item);
            if (CheckUnitIsReady())
            {
                _unit.SetState(UnitState.Ready);
                // The name is a fresh GUID, so no two ready units share one.
                gameObject.name = "npc_" + Guid.NewGuid().ToString();
                Exit(() => {
                    _unit.SetAsReady();
                });
                // Arrange runs right away while the exit tween is still playing; Exit has already
                // freed the Wear slot it refills.
                List<XWaypoint> waypoints = TeamHelper.GetCastle(_unit.Team).Waypoints;
                Singleton<UnitManager>.Instance.Arrange(_unit.Team, waypoints);
            }

            onSuccess?.Invoke();
        }
        else
        {
            onWrongWear?.Invoke();
        }
    }

    public void GoToWaypoint(XWaypoint nextWaypoint, Action onCompleted)
    {
        var v3 = nextWaypoint.transform.position;
        var endVector = new Vector3(v3.x, transform.position.y, v3.z);

        // The current slot is freed at once and the next is only claimed when the 0.1 s move ends,
        // so for that moment neither is marked occupied. The unit must already hold a waypoint.
        _unit.Helper.Waypoint.IsEmpty = true;
        _unit.Helper.Waypoint.Unit = null;

        transform.DOLocalMove(endVector, 0.1f)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                nextWaypoint.IsEmpty = false;
                nextWaypoint.Unit = this.gameObject;
                _unit.Helper.Waypoint = nextWaypoint;

                // Reaching the Wear slot makes a unit the active dummy: it takes the next nickname
                // queued for its team and the team is announced as having a unit ready.
                if (nextWaypoint.Type == WaypointType.Wear)
                {
                    _unit.NetworkNickName = Singleton<NickNameHelper>.Instance.GetInQueue(_unit.Team);
                    EventManager.FireLocal<int>(LocalActionTypes.UnitReady, _unit.Team);
                }
                onCompleted();
            });
    }

    /// <summary>
    /// Only infantry, archer and cavalry are handled; other types leave the object unchanged.
    /// </summary>
    public void AssignType(UnitTypes type, int team)
    {
        if (type == UnitTypes.Infantry)
        {
            var infantry = GameScenario.GetMinionDecleration(UnitTypes.Infantry, team);
            Singleton<XFactory>.Instance.Assign(gameObject,infantry);

        }
        else if (type == UnitTypes.Archer)
        {
            var archer = GameScenario.GetMinionDecleration(UnitTypes.Archer, team);
            Singleton<XFactory>.Instance.Assign(gameObject, archer);
        }
        else if (type == UnitTypes.Cavalry)
        {
            var cavalary = GameScenario.GetMinionDecleration(UnitTypes.Cavalry, team);
            Singleton<XFactory>.Instance.Assign(gameObject, cavalary);
        }
    }
}
