/*
 * Horse that a character can lead. Awake caches the animator and the child rope, hides the rope,
 * and plays the eating animation only in LobbyScene. PickUp records the carrier, hooks the rope
 * from the hand to the head, and plays a sigh. While a carrier is set, Update turns the horse
 * toward the player and moves it closer.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Horse : ProductionGood
{
    [SerializeField] private Transform _head;
    private Animator _animator;
    private CharacterControl _cc;

    private Transform _target;
    private HorseRope _rope;

    private float _followOffset = 3;
    private float _followSpeed = 1;
    private float _animSpeed = 3;
    public void Awake()
    {
        _animator = GetComponent<Animator>();
        _rope = GetComponentInChildren<HorseRope>();
        _rope.gameObject.SetActive(false);

        // With no Animator the trigger is skipped.
        if (Extensions.StringCompare(SceneManager.GetActiveScene().name, "LobbyScene"))
            _animator?.SetTrigger("Eat");
    }


    public override void PickUp(CharacterControl cc)
    {
        _cc = cc;
        _rope.SetRope(cc.HandRef, _head);
        _target = cc.Player.transform;
        _rope.gameObject.SetActive(true);
        // Does not call base.PickUp, so this sigh plays instead of the generic pickup sound.
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.HorseSigh, CTeamHelper.GetTeamCastle(Pg.Team).CastleAudioHelper.GetCastleSource());
    }

    /// <summary>
    /// Clearing the carrier stops Update from following, and the rope is hidden again.
    /// </summary>
    public override void Put()
    {
        base.Put();
        _cc = null;
        _rope.gameObject.SetActive(false);
    }

    private void SetSpeed(float speed)
    {
        _animator.SetFloat("Speed", speed);
    }

    private void SetAnimationSpeed(float speed)
    {
        _animator.speed = speed;
    }

    private void Update()
    {
        if (!_cc)
            return;

        HandlePickup();
    }

    private void HandlePickup()
    {
        if (_target)
        {
            var lookPos = _target.position - transform.position;
            var rotation = Quaternion.LookRotation(lookPos);
            // Turns 10% of the remaining angle each frame, so turn speed depends on frame rate.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, 0.1f);
            Move();
        }
    }

    private void Move()
    {
        // Only the x gap is compared. Example: horse at x 0, player at x 4 gives a gap of 4, more
        // than 3, so it follows; at a gap of 2 it stops and Speed drops to 0.
        if (Mathf.Abs(transform.position.x - _target.position.x) > _followOffset)
        {
            // With speed 1, each frame covers deltaTime's share of the remaining distance, so it
            // slows as it gets close.
            transform.position = Vector3.Lerp(transform.position, _target.position, _followSpeed * Time.deltaTime);
            SetSpeed(_animSpeed);
            return;
        }

        SetSpeed(0);
    }
}
