/*
 * Drives the mounted unit's visuals on top of the base minion. A second Animator for the horse
 * runs alongside the rider's Animator: both get speed values when moving, and the horse turns to
 * 45 degrees by a DOTween rotation when an attack starts and back to zero on ExitAttackState.
 * While the rider's IsAttacking flag is set, LateUpdate turns the spine toward a copy of Target
 * made in Start. EquipHorse applies the horse armour material for a level and moves the rider and
 * weapon holders into mounted poses. Death plays its sound through the team castle's audio source
 * and destroys the horse object along with the rider.
 */
using DG.Tweening;
using UnityEngine;



public class CCavalry : CMinion
{
    [SerializeField] SkinnedMeshRenderer HorseArmory;
    [SerializeField] private System.Collections.Generic.List<Material> HorseArmorMaterials;
    public GameObject Spine;
    public GameObject Target;
    public GameObject Horse;
    [SerializeField] private AudioSource _horseAudioSource;
    [SerializeField] private Animator _horseAnimator;
    /// <summary>
    /// Local position the rider takes once mounted; EquipHorse applies it.
    /// </summary>
    [SerializeField] private Vector3 _onHorsePos;

    [SerializeField] private Vector3 _shieldPos;
    [SerializeField] private Quaternion _shieldRot;
    [SerializeField] private Vector3 _swordPos;
    [SerializeField] private Quaternion _swordRot;

    [SerializeField] private GameObject _shieldsParent;
    [SerializeField] private GameObject _swordsParent;

    /// <summary>
    /// Written to both the horse's Speed and the rider's MoveSpeed parameters while moving, in
    /// place of the unit velocity that the base Move uses.
    /// </summary>
    const float _horseSpeed = 1f;
    AudioKey key;

    public override void Start()
    {
        base.Start();
        if (Target != null)
        {
            // Replaces the serialized reference with a fresh instance, so the LookAt in LateUpdate
            // aims at this copy rather than at the assigned object.
            Target = Instantiate(Target);
        }
        SetDefaults();
    }

    public override void Awake()
    {
        base.Awake();
        Minion = GetComponentInParent<Minion>();
    }

    public override void Attack()
    {
        base.Attack();
        // Tweens the horse to a 45 degree yaw over one second and halts its gait; ExitAttackState
        // tweens it back to zero.
        _horseAnimator.gameObject.transform.DOLocalRotate(new Vector3(0, 45, 0), 1f);
        _horseAnimator.SetFloat("Speed", 0f);
    }

    public override void Move()
    {
        // The base Move is not called, so the rider's MoveSpeed is the fixed horse speed and not
        // the minion's velocity.
        _horseAnimator.SetFloat("Speed", _horseSpeed);
        Animator.SetFloat("MoveSpeed", _horseSpeed);
    }

    public override void Die(bool explode)
    {
        OnDeathSFX();
        Animator.SetBool("IsAttacking", false);
        // Both animators are triggered, so the horse and the rider play their death together.
        _horseAnimator.SetTrigger("Death");
        Animator.SetTrigger("IsDead");
        IsActive = false;


        if (explode)
        {
            // With an explosion, every renderer under this object is hidden before Explode spawns
            // the broken body; unlike the base Die, _body is not deactivated here.
            foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>()) smr.enabled = false;
            foreach (var smr in GetComponentsInChildren<MeshRenderer>()) smr.enabled = false;
            Explode();
        }
    }

    public override void DestroyMinion()
    {
        StartCoroutine(nameof(DeathRoutine));
    }

    private System.Collections.IEnumerator DeathRoutine()
    {
        // The health bar goes at once, before the 2.5 second wait, while the horse and rider are
        // destroyed after it.
        if (HealthBar != null)
        {
            Destroy(HealthBar.gameObject);
        }
        yield return new WaitForSeconds(2.5f);

        // The horse's Animator object is destroyed explicitly, before this object.
        Destroy(_horseAnimator.gameObject);
        Destroy(gameObject);
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate so the spine rotation is applied after the Animator has posed the
        // skeleton for the frame; in Update the animation would overwrite it.
        if (Animator.GetBool("IsAttacking"))
        {
            if (Target != null)
            {
                Spine.transform.LookAt(Target.transform.position);
            }
        }
    }

    public void EquipHorse(int level)
    {
        // level indexes HorseArmorMaterials directly, so it must lie between 0 and the count minus
        // one, or an ArgumentOutOfRangeException is thrown.
        HorseArmory.material = HorseArmorMaterials[level];
        Horse.SetActive(true);
        Animator.SetBool("IsHorseEquipped", true);
        this.transform.localPosition = _onHorsePos;


        // The shield and sword holders move to their mounted local pose.
        _shieldsParent.transform.localPosition = _shieldPos;
        _shieldsParent.transform.localRotation = _shieldRot;

        _swordsParent.transform.localPosition = _swordPos;
        _swordsParent.transform.localRotation = _swordRot;
    }

    public void ExitAttackState()
    {
        _horseAnimator.gameObject.transform.DOLocalRotate(new Vector3(0, 0, 0), 1f);
    }

    public override void StartAttack()
    {
        base.StartAttack();
        Animator.SetBool("IsAttacking", true);
    }

    public override void EndAttack()
    {
        base.EndAttack();
        Animator.SetBool("IsAttacking", false);
    }

    public override void SetDefaults()
    {
        base.SetDefaults();
        Type = MinionTypes.Cavalry;
    }

    public override void PlayAttackSFX()
    {
        Singleton<AudioManager>.Instance.PlayWarSFX(AudioKey.SwordAttack2, _audioSource);
    }

    public void OnDeathSFX()
    {
        // Plays through the castle source of the minion's team rather than through this unit's own
        // _audioSource.
        var CastleAudioSource = CTeamHelper.GetTeamCastle(Minion.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlayWarSFX(AudioKey.HorseDeath, CastleAudioSource);
    }

	[ContextMenu("Test Ride")]
	public void TestRide()
	{
		Animator.SetBool("IsHorseEquipped", true);
        _horseAnimator.SetFloat("Speed", _horseSpeed);
        Animator.SetFloat("MoveSpeed", _horseSpeed);
    }
}
