/*
 * Drives an archer minion's attack: a small pool of arrow objects under the hand is filled at
 * setup, and animation-driven calls show one arrow, then hide it and fire a projectile. OnAttack
 * takes an inactive arrow from the pool and makes it current. OnAttackComplete plays the arrow
 * sound, hides that arrow and calls SpawnProjectile. The attack methods also set the animator
 * parameters, and the minion turns to face its target every frame.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CArcher : CMinion
{
    public GameObject ArcherBag;
    private List<GameObject> _arrows;
    /// <summary>
    /// The pool is created once with exactly this many arrows, and GetArrow scans only these
    /// indices.
    /// </summary>
    private const int _numArrowsToPool = 3;
    private GameObject _currentArrow;

    [SerializeField] private GameObject _arrowPrefab;
    [SerializeField] private GameObject _minionHandRef;

    public override void Start()
    {
        base.Start();
        SetDefaults();
    }

    public override void SetDefaults()
    {
        base.SetDefaults();
        Minion.TopBezierPoint = 2;
        Type = MinionTypes.Archer;
        FillArrowPool();
    }

    /// <summary>
    /// Each arrow is created inactive as a child of the hand reference, so showing it places it in
    /// the hand.
    /// </summary>
    private void FillArrowPool()
    {
        _arrows = new List<GameObject>();
        for (int i = 0; i < _numArrowsToPool; i++)
        {
            GameObject newArrow = Instantiate(_arrowPrefab, _minionHandRef.transform);
            newArrow.SetActive(false);
            _arrows.Add(newArrow);
        }
    }

    /// <summary>
    /// Returns the first inactive arrow after activating it, or null when all three are already
    /// active.
    /// </summary>
    GameObject GetArrow()
    {
        for (int i = 0; i < _numArrowsToPool; i++)
        {
            if (!_arrows[i].activeInHierarchy)
            {
                GameObject arrow = _arrows[i];
                SetArrow(arrow);
                return arrow;
            }
        }

        return null;
    }

    void ReleaseArrow(GameObject _arrow)
    {
        PlayAttackSFX();
        DiscardArrow(_arrow);
    }

    /// <summary>
    /// Hides the arrow currently shown before activating the new one, so this path leaves at most
    /// one arrow visible.
    /// </summary>
    void SetArrow(GameObject _arrow)
    {
        if (_currentArrow != null)
        {
            DiscardArrow(_currentArrow);
        }

        _arrow.SetActive(true);
    }

    void DiscardArrow(GameObject _arrow)
    {
        _arrow.SetActive(false);
        // Clearing the field here means OnAttackComplete has no current arrow until the next
        // OnAttack.
        _currentArrow = null;
    }

    public void OnAttack()
    {
        _currentArrow = GetArrow();
    }

    public void OnAttackComplete()
    {
        ReleaseArrow(_currentArrow);
        SpawnProjectile();
    }

    public void EquipBag()
    {
        ArcherBag.SetActive(true);
    }

    public override void Update()
    {
        base.Update();
        if (Minion.Target != null)
        {
            transform.LookAt(Minion.Target);
        }
    }

    public override void Attack()
    {
        // Stops before touching the animator if this object or its animator is already gone.
        if (gameObject == null || this == null || Animator == null)
            return;
        Animator?.SetFloat("MoveSpeed", 0);
        Animator?.SetTrigger("Attack");
    }

    public override void StartAttack()
    {
        base.StartAttack();
        Animator.SetBool("IsAttacking", true);
    }

    public override void EndAttack()
    {
        base.EndAttack();
        // The flag is cleared only when it is set, so repeated EndAttack calls make no extra
        // animator writes.
        if (!Animator.GetBool("IsAttacking"))
        {
            return;
        }
        Animator.SetBool("IsAttacking", false);
    }


    public override void PlayAttackSFX()
    {
        Singleton<AudioManager>.Instance.PlayWarSFX(AudioKey.ArrowAttack, _audioSource);
    }
}
