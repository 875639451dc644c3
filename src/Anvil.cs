/*
 * Drives the anvil's visuals according to its castle level. Start stops the particle systems,
 * reads the level from CastleObj and passes it to the animator. For levels above Basic, Interact
 * and EndInteract switch the rope, the outline and the "IsWorking" animator bool on and off.
 * TriggerAnimation picks a hammer-hit coroutine at Basic or a smash trigger at Advance. Shake
 * plays the particles and starts a DOTween scale shake, and AnimateJuice and OnSmashDown stop the
 * particles again after a short wait. OnPut and EndProcess keep _productionGood pointing at the
 * current good.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Anvil : Item
{

    /// <summary>
    /// Shake and an Intermediate Interact play these particle systems; Start, EndInteract and both
    /// coroutines stop them.
    /// </summary>
    [SerializeField] private List<ParticleSystem> _juiceParticles = default;
    [SerializeField] private AnvilRope _rope;
    [SerializeField] private Transform _slotTransform = default;

    private ProductionGood _productionGood = null;
    /// <summary>
    /// Seconds AnimateJuice waits after a hammer hit before it stops the particles.
    /// </summary>
    private float _delay = .3f;
    private Animator _animator;
    private int _level = 0;
    private OL.Outline _outline;

    /// <summary>
    /// These four values go straight into DOShakeScale: a 0.2 s shake, strength 0.1, vibrato 1 and
    /// randomness 0.
    /// </summary>
    const float _shakeDuration = .2f;
    const float _shakePower = .1f;
    const int _vibrato = 1;
    const int _randomness = 0;
    const float _smashParticleDelay = 0.15f;


    public override void Awake()
    {
        base.Awake();
        // Subscribing in Awake keeps _productionGood current whenever a good is put on the anvil.
        OnItemPut += OnPut;
        _animator = GetComponentInChildren<Animator>();
        _outline = GetComponentInChildren<OL.Outline>();
    }

    public override void Start()
    {
        _juiceParticles.ForEach(x => x.Stop());
        // The level is read before base.Start runs, and Interact, EndInteract and TriggerAnimation
        // branch on it.
        _level = CastleObj.Level;

        // The animator receives AnvilLevel only when a rope is assigned.
        if (_rope)
        {
            _rope.gameObject.SetActive(false);
            _animator.SetInteger("AnvilLevel", _level);
        }
        base.Start();
    }

    public override void Interact(CharacterControl cc)
    {
        _interactorCC = cc;

        // At Basic level, or when no rope is assigned, only the interactor is recorded; hammer
        // hits come through TriggerAnimation instead.
        if (_level == (int)Level.Basic || _rope == null) //basic
        {
            return;
        }
        else
        {
            if (_level == (int)Level.Advance) //smash anvil
            {
                // Only the Advance level turns the player to face the anvil before the rope
                // starts.
                SnapToPose();
            }

            //start rope animation
            _rope.SetRope(cc);
            _rope.gameObject.SetActive(true);

            _outline.enabled = false;
            _animator.SetBool("IsWorking", true);

            // At Intermediate the particles run for the whole interaction, until EndInteract stops
            // them.
            if (_level == (int)Level.Intermediate) //intermediate
            {
                _juiceParticles.ForEach(x => x.Play());
            }
        }
    }

    public override void EndInteract()
    {
        base.EndInteract();
        _interactorCC = null;

        if (_level == (int)Level.Basic || _rope == null)
        {
            return;
        }
        else
        {
            _rope.ResetRope();

            _rope.gameObject.SetActive(false);

            _animator.SetBool("IsWorking", false);
            _outline.enabled = true;

            // Stopping by name only works because HammerHit starts the coroutine through the
            // string overload.
            StopCoroutine("AnimateJuice");
            _juiceParticles.ForEach(x => x.Stop());
        }
    }

    IEnumerator AnimateJuice()
    {
        Shake();
        yield return new WaitForSeconds(_delay);
        _juiceParticles.ForEach(x => x.Stop());

    }

    private void Shake()
    {
        _juiceParticles.ForEach(x => x.Play());
        transform.DOShakeScale(_shakeDuration, _shakePower, _vibrato, _randomness, true, ShakeRandomnessMode.Harmonic);
        transform.localScale = Vector3.one;
    }

    public override void TriggerAnimation(ParticleSystem particles = null)
    {
        if (_level == (int)Level.Basic) //basic
        {
            HammerHit();
        }
        else if (_level == (int)Level.Advance) //smash anvil
        {
            AnvilSmash();
        }
        // The base call runs at every level, so Intermediate gets only the base behaviour here.
        base.TriggerAnimation();
    }

    private void AnvilSmash()
    {
        _animator.SetTrigger("IsWorking");
    }

    public void HammerHit() => StartCoroutine("AnimateJuice");

    private void OnPut(ProductionGood pg) => _productionGood = pg;

    public override void EndProcess()
    {
        base.EndProcess();
        // The good is read again from the children after processing rather than taken from the
        // value OnPut stored.
        _productionGood = GetComponentInChildren<ProductionGood>();
    }

    public override void Update()
    {
        base.Update();
    }

    private void SnapToPose()
    {
        Vector3 rot;
        rot = _interactorCC.Player.transform.rotation.eulerAngles;
        // Pitch and roll are kept and yaw is forced to -180 degrees; for example (10, 45, 0)
        // becomes (10, -180, 0).
        _interactorCC.Player.transform.rotation = Quaternion.Euler(rot.x, -180f, rot.z);
    }

    /// <summary>
    /// Holds the particles for 0.15 s, against 0.3 s for a hammer hit.
    /// </summary>
    public IEnumerator OnSmashDown()
    {
        Shake();
        _juiceParticles.ForEach(x => x.Play());
        yield return new WaitForSeconds(_smashParticleDelay);

        _juiceParticles.ForEach(x => x.Stop());
    }
}
