/*
 * Keeps a commander's own-team minions boosted while they stay inside a sphere around the
 * commander. Set must run first: it caches the Player and a private copy of that player type's
 * XBooster, and until then Update does nothing. While a commander is in the war zone, CheckRange
 * runs on the server each frame: it finds eligible minions in range, boosts newcomers, unboosts
 * any that left, and records the current set in _boostedMinions. Once the commander leaves the war
 * zone, Update turns boosting off and unboosts every tracked minion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Booster : MonoBehaviour
{
    [SerializeField] public List<Collider> objects;
    [SerializeField] private List<Minion> _boostedMinions = new List<Minion>();

    public XBooster _booster;
    private Player _player;
    void Start()
    {
        

    }
    public void Set()
    {
        _player = GetComponent<Player>();
        // The clone keeps this component's booster values apart from the shared scenario template,
        // since XBooster holds only value fields.
        _booster = GameScenario.GetPlayer(_player.Type).Boost.Clone();
    }

    void Update()
    {
        // Both stay null until Set is called, so a Booster that was never set does nothing.
        if (_player != null && _booster != null)
        {
            if(_player.Type == PlayerType.Commander&&_player.InWarZone)
                 CheckRange();
            else if (_player.Type == PlayerType.Commander && !_player.InWarZone)
            {
                // Leaving the war zone clears every tracked boost regardless of range and resets
                // the network flag.
                _player.NetworkIsBoosting = false;
                _boostedMinions.ForEach(x => x.Boost(_booster, false));
                _boostedMinions.Clear();
            }

        }
    }

    private void CheckRange()
    {
        if (!_player.isServer)
            return;
        // When this returns early, _boostedMinions keeps its current contents.
        if (!_player.InWarZone)
        {
            _player.NetworkIsBoosting = false;
            return;
        }

        // Radius is BoostRange and the layer mask is the player's team layers; only colliders
        // carrying a Minion are kept.
        var foundColliders = Physics.OverlapSphere(transform.position, _booster.BoostRange, Singleton<SettingsHelper>.Instance.TeamLayers[_player.Team]).Where(x => x.GetComponent<Minion>() != null).ToArray();
        var allMinions = new List<Minion>();

        foundColliders.ToList().ForEach(x => allMinions.Add(x.GetComponent<Minion>()));

        // Only marching, attacking or engaged minions on the player's team count; others in range
        // are neither boosted nor counted toward the flag.
        allMinions = allMinions.Where(x => (x.GetComponent<Minion>().State == UnitState.Marching || x.GetComponent<Minion>().State == UnitState.Attacking || x.GetComponent<Minion>().State==UnitState.Engaged) && x.GetComponent<Minion>().Team == _player.Team).ToList();
        // The network flag is written only on a change: on when at least one eligible minion is
        // near, off when none.
        if (allMinions.Count > 0 && !_player.IsBoosting)
            _player.NetworkIsBoosting = true;
        else if (allMinions.Count <= 0 && _player.IsBoosting)
            _player.NetworkIsBoosting = false;
        var boosted = new List<Minion>();
        foreach (var minion in allMinions)
        {
            if (foundColliders.Count(x => x.GetComponent<Minion>().UnitID == minion.UnitID) > 0)
            {
                // Boost(true) is sent only when the minion is not already boosted, so a minion
                // that stays in range is not boosted again each frame.
                if (!minion.Boosted)
                {
                    minion.Boost(_booster, true);
                }
                boosted.Add(minion);
            }
            else
            {
                if (minion.Boosted)
                {
                    minion.Boost(_booster, false);
                }  
            }
        }
        // Tracked minions missing from this frame's set are unboosted and dropped; e.g. tracked
        // {A,B} and boosted now {B,C}: A is unboosted and removed, and B and C remain after the
        // merge below.
        if (_boostedMinions.Count > 0)
        {
            var removed = new List<Minion>();
            foreach (var minion in _boostedMinions)
            {
                if (!boosted.Contains(minion))
                {
                    removed.Add(minion);
                    minion.Boost(_booster, false);
                }
            }
            _boostedMinions.RemoveAll(x => removed.Contains(x));
        }
        _boostedMinions.AddRange(boosted);
        // Distinct drops the duplicate entries AddRange creates for minions boosted on both
        // frames.
        _boostedMinions = _boostedMinions.Distinct().ToList();



    }

    /// <summary>
    /// Editor gizmo showing the boost radius, drawn only once Set has supplied _booster.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_booster == null)
            return;
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, _booster.BoostRange);
    }
}
