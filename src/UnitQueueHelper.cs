/*
 * Per-team queues of unit requests and siege-weapon requests. UnitReady events dequeue the team's
 * first unit request and assign it on the castle's waypoints. SiegeWeaponReady events remove one
 * siege entry and start the next while any remain. GameEnded clears both queues.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitQueueHelper : Singleton<UnitQueueHelper>
{
    [SerializeField]
    public List<QueueData> UnitQueue = new List<QueueData>();
    [SerializeField]
    public List<SiegeWeaponQueueData> SiegeWeaponQueue = new List<SiegeWeaponQueueData>();
    public override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        EventManager.SubscribeLocal<int>(LocalActionTypes.UnitReady, AssignType);
        EventManager.SubscribeLocal<int>(LocalActionTypes.SiegeWeaponReady, RemoveSiegeWeaponQueue);
        EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, OnGameEnded);
    }

    public void AddToQueue(UnitTypes type, int team, System.Action onSuccess = null, System.Action<GameResponse> onError = null)
    {
        // A team can hold at most 4 queued units. A fifth request returns without calling
        // onSuccess or onError.
        if (UnitQueue.Count(x => x.Team == team) >= 4)
        {
            return;
        }

        var _castle = TeamHelper.GetCastle(team);
        var _firstWear = _castle.Waypoints.FirstOrDefault(x => x.Team == team && x.Type == WaypointType.Wear);

        // Every branch adds the request, but only when a Dummy holds the first Wear waypoint is a
        // unit assigned at once.
        if (_firstWear.Unit == null)
        {
            // First Object
            UnitQueue.Add(new QueueData(type, team));
        }
        else if (_firstWear.Unit.GetComponent<Unit>().Type == UnitTypes.Dummy)
        {
            // Dummy in place
            UnitQueue.Add(new QueueData(type, team));

            // switch
            AssignType(type, team);
        }
        else
        {
            // Start queue line
            UnitQueue.Add(new QueueData(type, team));
        }

        // Add unit to castle indicator
        _castle.AddToQueue(team, type);
    }

    void OnGameEnded(int team)
    {
        CleanQueues();
    }

    void CleanQueues()
    {
        UnitQueue.Clear();
        SiegeWeaponQueue.Clear();
    }

    public void RemoveFromQueue(int team, bool force)
    {
        // Without force nothing is removed. Removal takes the team's first queued entry.
        if (!force) return;

        if (UnitQueue.Count(x => x.Team == team) > 0)
        {
            QueueData _queue = UnitQueue.FirstOrDefault(x => x.Team == team);
            if (_queue != null)
            {
                UnitQueue.Remove(_queue);
            }
        }
    }

    public void AddSiegeWeaponQueue(int team)
    {
        // Production starts only when the team has no pending entry. The first request starts it
        // and makes the count 1, while a second request during production just raises the count to
        // 2.
        if (SiegeWeaponQueue.Count(x => x.Team == team) < 1)
        {
            ProduceSiegeWeapon(team);
        }

        SiegeWeaponQueueData _queue = new SiegeWeaponQueueData(team);
        SiegeWeaponQueue.Add(_queue);

        CastleObject _co = TeamHelper.GetCastleObject(XItemTypes.Tent, team);
        _co.NetworkIsBusy = true;
        _co.NetworkSiegeWeaponCount = SiegeWeaponQueue.Count(x => x.Team == team);
    }

    public void RemoveSiegeWeaponQueue(int team)
    {
        SiegeWeaponQueueData _queue = SiegeWeaponQueue.FirstOrDefault(x => x.Team == team);
        if (_queue != null)
        {
            SiegeWeaponQueue.Remove(_queue);
            CastleObject _co = TeamHelper.GetCastleObject(XItemTypes.Tent, team);
            _co.NetworkSiegeWeaponCount = SiegeWeaponQueue.Count(x => x.Team == team);
            // Reads the count just written. If entries remain, the next weapon starts and the tent
            // stays busy; otherwise it is marked not busy.
            if (_co.SiegeWeaponCount > 0)
            {
                ProduceSiegeWeapon(team);
                return;
            }
            else
            {
                _co.NetworkIsBusy = false;
            }
        }
    }

    public void ProduceSiegeWeapon(int team)
    {
        CastleObject _co = TeamHelper.GetCastleObject(XItemTypes.Tent, team);
        UnitManager.Instance.StartProducingSiegeWeapon(team, _co);
    }

    /// <summary>
    /// Assigns the team's oldest queued unit type, then removes that same entry. Does nothing when
    /// the team's queue is empty.
    /// </summary>
    public void AssignType(int team)
    {

        List<XWaypoint> _waypoints = TeamHelper.GetCastle(team).Waypoints;
        QueueData _data = UnitQueue.FirstOrDefault(x => x.Team == team);
        if (_data != null)
        {
            UnitManager.Instance.AssignType(_data.UnitType, _data.Team, _waypoints);

            RemoveFromQueue(team, true);
        }
    }

    // dummy request before real unit
    public void AssignType(UnitTypes type, int team)
    {

        List<XWaypoint> _waypoints = TeamHelper.GetCastle(team).Waypoints;
        UnitManager.Instance.AssignType(type, team, _waypoints);
        // This removes the team's first entry, which is the request just added only when the
        // team's queue held nothing before it.
        RemoveFromQueue(team, true);
    }

    public List<QueueData> GetTeamQueue(int team)
    {
        return UnitQueue.Where(x => x.Team == team).ToList();
    }
}
