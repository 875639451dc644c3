/*
 * Holds the Action fields through which a unit's logic and its visual components talk, plus entry
 * methods that other code calls with old and new values. Most entry methods start a coroutine that
 * invokes the matching callback with the new value and then yields once. A coroutine runs up to
 * its first yield right away, so the callback fires inside the call itself. Handlers are plain
 * Action fields: subscribers add themselves with +=, while an = assignment replaces every other
 * handler.
 */
using System;
using System.Collections;
using UnityEngine;

public class UnitEvents : MonoBehaviour
{
    public Action<Unit> OnTargetSpotted;
    public Action<Unit> OnTargetReached;

    public Action<string> OnTargetDestroyed;

    public Action<bool> OnDead;
    public Action OnDestroy;

    public Action OnAttackStarted;

    public Action<float> OnHit;

    public Action<float> OnHealthChanged;
    public Action OnHealthDecreased;

    public Action OnAttackEnded;

    public Action<UnitTypes> OnMinionCreated;

    public Action<string> OnNickNameChanged;

    public Action OnMinionTrash;

    public Action OnDummyCreated;

    public Action OnMinionExit;

    public Action OnMinionReady;

    public Action<bool> OnGhostStateChanged;
    public Action<bool> OnBoostChanged;
    public Action<int> OnMinionLevelChanged;


    public Action<XEquipment> OnEquipItem;
    public Action<UnitState> OnChangeState;





    /// <summary>
    /// StartCoroutine needs this object to be active; on an inactive object the coroutine does not
    /// start and no handler runs.
    /// </summary>
    public void OnEquip(XEquipment item)
    {
        StartCoroutine(EquipRoutine(item));
    }

    private IEnumerator EquipRoutine(XEquipment item)
    {
        if (OnEquipItem != null)
        {
            OnEquipItem(item);
        }
        yield return null;
    }

    public void OnDummyCreate()
    {
        StartCoroutine(DummyCreate());
    }

    private IEnumerator DummyCreate()
    {
        if (OnDummyCreated != null)
        {
            OnDummyCreated();
        }
        yield return null;
    }

    /// <summary>
    /// Unlike most entry points, hits are delivered directly without a coroutine.
    /// </summary>
    public void OnUnitHit(float damage)
    {
        if (OnHit != null)
        {
            OnHit(damage);
        }
    }
    public void OnTargetDestroy(string unitID)
    {
    }

    public void HealthChanged(float health)
    {
        StartCoroutine(HealthChangeRoutine(health));
    }

    private IEnumerator HealthChangeRoutine(float health)
    {
        if (OnHealthChanged != null)
        {
            OnHealthChanged(health);
        }
        yield return null;
    }

    public void OnAssigned(UnitTypes oldType, UnitTypes newType)
    {
        // oldType is ignored; only the new type decides which callback runs.
        StartCoroutine(ChangeAssign(newType));
    }

    private IEnumerator ChangeAssign(UnitTypes newType)
    {
        // Any type other than Dummy or Trash counts as a created minion; Trash raises
        // OnMinionTrash, and Dummy raises nothing here.
        if (newType != UnitTypes.Dummy && newType != UnitTypes.Trash)
        {
            if (OnMinionCreated != null)
            {
                OnMinionCreated(newType);
            }

        }
        else if (newType == UnitTypes.Trash)
        {
            OnMinionTrash?.Invoke();
        }
        yield return null;
    }

    public void OnStateChanged(UnitState oldState, UnitState newState)
    {
        StartCoroutine(ChangeState(newState));
    }

    public void OnGhostChanged(bool o, bool n)
    {
        StartCoroutine(GhostChange(n));
    }
    public void OnBoostChange(bool o, bool n)
    {
        StartCoroutine(BoostChanged(n));
    }

    public void NickNameChange(string o, string n)
    {
        StartCoroutine(NickNameChangeRoutine(n));
    }

    public void OnLevelChanged(UnitTypes type, int o, int n)
    {
        // Level changes reach subscribers through OnMinionCreated with the unit type only; the new
        // level n is passed to ChangeLevel but not forwarded.
        StartCoroutine(ChangeLevel(type, n));
    }

    private IEnumerator NickNameChangeRoutine(string nickName)
    {
        if (OnNickNameChanged != null)
        {
            OnNickNameChanged(nickName);
        }
        yield return null;
    }

    private IEnumerator ChangeLevel(UnitTypes type, int level)
    {
        if (OnMinionCreated != null)
        {
            OnMinionCreated(type);
        }
        yield return null;
    }

    private IEnumerator GhostChange(bool isGhost)
    {
        if (OnGhostStateChanged != null)
        {
            OnGhostStateChanged(isGhost);
        }
        yield return null;
    }
    private IEnumerator BoostChanged(bool boost)
    {
        if (OnBoostChanged != null)
        {
            OnBoostChanged(boost);
        }
        yield return null;
    }

    private IEnumerator ChangeState(UnitState newState)
    {
        // OnChangeState fires first, then at most one of the specific callbacks in the chain
        // below.
        if (OnChangeState != null)
        {
            OnChangeState(newState);
        }
        if (newState == UnitState.Ready)
        {
            OnMinionReady?.Invoke();
        }
        else if (newState == UnitState.Exit)
        {
            OnMinionExit?.Invoke();
        }
        else if (newState == UnitState.Attacking && OnAttackStarted != null)
        {
            OnAttackStarted();
        }
		else if (newState == UnitState.Dead || newState == UnitState.ExplodeDead)
        {
            // OnDead receives true for ExplodeDead and false for plain Dead.
            OnDead?.Invoke(newState == UnitState.ExplodeDead);
        }
        else if (newState != UnitState.Attacking)
        {
            if (OnAttackEnded != null)
            {
                OnAttackEnded();
            }
        }

        yield return null;
    }
}
