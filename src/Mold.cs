/*
 * Animates molten metal filling the mold. Process starts PourSequence by name: the lava plane
 * appears, rises after 0.5 s and particles play. EndProcess and TriggerRevoke both call OnEmpty,
 * which stops that coroutine, kills the plane's tweens and puts the plane back hidden at
 * InitLavaPos. The castle object's level is read in Awake; above 0, the child MoldWater is
 * initialised with this mold and the child animator gets "Pour" during the rise. Put marks the
 * character busy for 2 seconds.
 */
using System.Collections;
using DG.Tweening;
using Mirror;
using UnityEngine;

public class Mold : Item
{
    [SerializeField] public GameObject _lavaPlane;
    [SerializeField] public ParticleSystem _particleSystem;
    [SerializeField] private Animator _animator;
    
    /// <summary>
    /// Copied once in Awake; stays 0 when there is no CastleObj.
    /// </summary>
    private int _level;
    /// <summary>
    /// World Y the lava plane rises to, since DOMoveY moves in world space.
    /// </summary>
    private const float _topPos = 0.14f;
    private const float _duration = 1.5f;
    private float _waitDuration = 0.5f;
    private MoldWater _moldWater;
    /// <summary>
    /// World Y that ResetPlane restores; MoldWater also tweens the plane back down to it.
    /// </summary>
    public float InitLavaPos;

    public override void Awake()
    {
        base.Awake();
        
        _particleSystem.Stop();

        if (CastleObj)
        {
            _level = CastleObj.Level;
        }
        
        _animator = GetComponentInChildren<Animator>();
        
        if (_level > 0)
        {
            // Above level 0 a MoldWater child is required, because the next call uses it
            // unchecked.
            _moldWater = GetComponentInChildren<MoldWater>();
            _moldWater.SetDefaults(this);

        }
    }

    private IEnumerator PourSequence()
    {
        _lavaPlane.SetActive(true);
        yield return new WaitForSeconds(_waitDuration);
        _lavaPlane.transform.DOMoveY(_topPos, _duration);
        _particleSystem.Play();

        if (_level > 0)
        {
            // With 0.5 and 1.5 this waits 0.75 s, halfway through the 1.5 s rise.
            yield return new WaitForSeconds(_waitDuration * _duration);
            _animator.SetTrigger("Pour");
        }
    }

    public override void Put(CharacterControl cc = null)
    {
        base.Put(cc);
        if (cc != null)
        {
            // LockPlayer clears Busy again after 2 seconds.
            cc.Busy = true;
            StopCoroutine(LockPlayer(cc));
            StartCoroutine(LockPlayer(cc));
        }
    }

    private IEnumerator LockPlayer(CharacterControl cc)
    {
        yield return new WaitForSeconds(2);
        cc.Busy = false;
    }
    
    public void OrePoured()
    {
        // Started by name so OnEmpty stops it by name.
        StartCoroutine("PourSequence");
    }

    private void ResetPlane()
    {
        _lavaPlane.SetActive(false);
        // Only Y is reset; X and Z keep their current values.
        _lavaPlane.transform.position = new Vector3(_lavaPlane.transform.position.x,
            InitLavaPos, _lavaPlane.transform.position.z);
    }
    
    public void OnEmpty()
    {
        StopCoroutine("PourSequence");
        // Kills tweens whose target is the plane's transform, so a rise still running can't move
        // it after the reset.
        DOTween.Kill(_lavaPlane.transform);
        ResetPlane();

        _particleSystem.Stop();
    }

    public override void Process()
    {
        base.Process();
        
        OrePoured();
    }

    public override void EndProcess()
    {
        base.EndProcess();
        
        OnEmpty();
    }

    public override void TriggerRevoke(ParticleSystem particles = null)
    {
        base.TriggerRevoke(particles);
        OnEmpty();
    }

    public override void TriggerAnimation(ParticleSystem particles = null)
    {
        base.TriggerAnimation(particles);
    }
}
