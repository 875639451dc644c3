/*
 * Drives a character's Animator parameters, particle effects and hand attachment points, using the
 * CharacterControl on the same GameObject. Most pose changes go through SetTopPose, which writes
 * one integer "TopPose" parameter from the Pose enum. SetInteractionAnimation and
 * EndInteractionAnimation bracket work at a castle object and keep it in CurrentCastleObject so
 * callbacks such as OnAnvilHit can reach it. Several methods point the controller's HandRef at one
 * of the serialized pose transforms. Putting into a mold runs the Pour coroutine, which waits the
 * controller's ore delay and then ends its process.
 */
using System.Collections;
using UnityEngine;

public class CharacterAnimator : MonoBehaviour
{
    /// <summary>
    /// Hand attachment points written to the controller's HandRef: _carryPose, _hammerPose and
    /// HorsePose by SetPOPose, _repairPose by SetRepairState, and AnvilRopePose at anvils above
    /// level 0.
    /// </summary>
    [SerializeField] public Transform _hammerPose;
    [SerializeField] private Transform _carryPose;
    [SerializeField] private Transform _repairPose;
    /// <summary>
    /// Parent the carried object snaps to, at zero local offset and rotation, when it is put into a
    /// mold.
    /// </summary>
    [SerializeField] public Transform _pourPose;
    [SerializeField] public Transform HorsePose;
    [SerializeField] public Transform AnvilRopePose;

    /// <summary>
    /// If unassigned, SetForgeState creates this once from the theme prefab; afterwards it is only
    /// toggled active and inactive.
    /// </summary>
    [SerializeField] private GameObject forgeHammer;
    [SerializeField] public LineRenderer _anvilRope;
    
    public Animator Animator;
    public ParticleSystem RepairParticles;
    public ParticleSystem RepairInstance;
    /// <summary>
    /// Set by SetInteractionAnimation and cleared by EndInteractionAnimation; OnAnvilHit does
    /// nothing while it is null.
    /// </summary>
    public CastleObject CurrentCastleObject;
    [SerializeField] private ParticleSystem _particleSystem;

    [SerializeField] private ParticleSystem _slapEffect;
    [SerializeField] private ParticleSystem _slapStun;
    /// <summary>
    /// Non-null from SetRepairState until EndRepair, which uses it as a guard so a second EndRepair
    /// does nothing.
    /// </summary>
    public GameObject RepairFX;
    private CharacterControl _cc;
    private AudioManager _audioManager;
    private AudioSource _audioSource;

    /// <summary>
    /// Caches the controller, Animator and AudioSource from this GameObject; later methods test
    /// Animator and _cc because either may be missing. Effects are stopped here so none play until
    /// a method starts them.
    /// </summary>
    void Awake()
    {
        _cc = GetComponent<CharacterControl>();
        Animator = GetComponent<Animator>();
        _audioManager = Singleton<AudioManager>.Instance;

        RepairParticles?.Stop();
        _particleSystem?.Stop();
        _audioSource = GetComponent<AudioSource>();

        if (_slapEffect != null)
        {
            _slapEffect.Stop();
        }

        if (_slapStun != null)
        {
            _slapStun.Stop();
        }
        
    }
    
    void Update()
    {

    }

    public void PullLever()
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("PullLever");
        }
    }

    public void PlayErrorSound()
    {
        if (_audioManager == null)
        {
            return;
        }
    }

    public void SetDeath()
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("Death");
        }

        PlayDeathSFX();
    }

    void PlayDeathSFX()
    {
        Singleton<AudioManager>.Instance?.PlaySFX(AudioKey.CommanderDeath, _audioSource);
    }

    /// <summary>
    /// Only picks the hand attachment for the carried good and stores it in HandRef; nothing is
    /// moved and no animator parameter is set. A Horse selects HorsePose, and any type but
    /// RepairHammer or Horse selects _carryPose.
    /// </summary>
    public void SetPOPose()
    {
        if (_cc == null || _cc.CarryingGood == null)
        {
            return;
        }

        Transform handRef;
        switch (_cc.CarryingGood.Type)
        {
            case XItemTypes.RepairHammer:
                handRef = _hammerPose;
                break;
            case XItemTypes.Horse:
                handRef = HorsePose;
                break;
            default:
                handRef = _carryPose;
                break;
        }
        _cc.HandRef = handRef;
    }

    public void SetAttackState(bool isAttacking)
    {
        if (Animator != null)
        {
            Animator?.SetBool("IsAttacking", isAttacking);
        }
    }

    public void TriggerAttack()
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("Attack");
        }
    }

    public void Slap()
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("Slap");
        }
    }

    /// <summary>
    /// DanceRoutine clears the controller's Busy flag 8 seconds later, even when there is no
    /// Animator.
    /// </summary>
    public void Dance()
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("Dance");
        }

        StartCoroutine("DanceRoutine");
    }

    IEnumerator DanceRoutine()
    {
        yield return new WaitForSeconds(8);

        if (_cc != null)
        {
            _cc.Busy = false;
        }
    }

    /// <summary>
    /// Two delays: TriggerSlapped runs 0.2 s after this call, and its stun effect starts 0.05 s
    /// after that, about 0.25 s in total. isDizzy then stays true until GatherSelf.
    /// </summary>
    public void GetSlapped()
    {
        Invoke("TriggerSlapped", 0.2f);
    }

    private void TriggerSlapped()
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("GetSlapped");

                       Animator?.SetBool("isDizzy", true);
        }

        StartCoroutine(PlaySlapEffect());

    }

    IEnumerator PlaySlapEffect()
    {
        yield return new WaitForSeconds(0.05f);
        PlaySlapStunVFX();
    }

    public void GatherSelf()
    {
        if (Animator != null)
        {
            Animator?.SetBool("isDizzy", false);
        }

        SetIdle();
        StopStunVFX();
    }

    private void SetTopPose(int pose)
    {
        if (Animator != null)
        {
            Animator?.SetInteger("TopPose", pose);
        }
    }

    public void SetClimbState(bool isClimbing)
    {

        if (Animator != null)
        {
            Animator?.SetBool("IsClimbing", isClimbing);
        }
    }

    public void SetSpeed(float speed)
    {
        if (Animator != null)
        {
            Animator?.SetFloat("MoveSpeed", speed);
        }
    }

    public float GetSpeed()
    {
        if (Animator != null)
        {
            return Animator.GetFloat("MoveSpeed");
        }
        return 0;
    }

    public void SlowDown()
    {
    }

    public void SetIdleState()
    {
        SetTopPose((int)Pose.Empty);
    }

    private void SetBringHorse()
    {
        SetTopPose((int)Pose.Horse);
    }

    public void SetCarryState()
    {
        SetTopPose((int)Pose.Carry);
    }

    /// <summary>
    /// The carried object's animation is triggered and it is handed to the castle object through
    /// Ore.OnPut before Pour starts. The cast needs the carried object to be an Ore or null;
    /// another Item type throws InvalidCastException.
    /// </summary>
    private void SetPourState(CastleObject co)
    {

        _cc?.CarryingObject?.TriggerAnimation();

        ((Ore)_cc?.CarryingObject)?.OnPut(co);

        _cc?.transform.LookAt(null, Vector3.up);

        StartCoroutine("Pour");
    }

    /// <summary>
    /// Holds "IsPouring" true for the controller's _destroyOreDelay seconds, then clears it and
    /// calls _ProcessEnd. _cc is used unchecked here, so a CharacterControl must be present.
    /// </summary>
    IEnumerator Pour()
    {

        if (Animator != null)
        {
            Animator?.SetBool("IsPouring", true);
        }

        yield return new WaitForSeconds(_cc._destroyOreDelay);
        if (Animator != null)
        {
            Animator?.SetBool("IsPouring", false);
        }

        _cc._ProcessEnd();
    }

    /// <summary>
    /// Above level 0 the hand follows AnvilRopePose and no hammer is shown. At level 0 the hammer
    /// is shown; the first time, it is loaded from the current theme's ForgeHammer_0 prefab and
    /// parented to the current HandRef.
    /// </summary>
    private void SetForgeState(CastleObject co)
    {
        if (co == null || _cc == null)
        {
            return;
        }

        SetTopPose((int)Pose.Forge);

        if (Animator != null)
        {
            Animator?.SetInteger("AnvilLevel", co.Level);
        }

        if (co.Level > 0)
        {
            _cc.HandRef = _cc.CharacterAnimator?.AnvilRopePose;
            return;
        }
        
        if (forgeHammer != null)
        {
            forgeHammer.SetActive(true);
            return;
        }

        var theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;
        var prefab = Resources.Load<GameObject>("Themes/" + theme + "/Prefabs/ProductionGoods/ForgeHammer_0");
        var inst = Instantiate(prefab);
        inst.transform.SetParent(_cc.HandRef);
        inst.transform.position = Vector3.zero;
        // localPosition is assigned after position and decides the placement, so the hammer ends
        // at the HandRef origin.
        inst.transform.localPosition = Vector3.zero;
        inst.transform.rotation = Quaternion.identity;

        forgeHammer = inst;
    }

    public void SetHammerPose()
    {
        SetTopPose((int)Pose.Hammer);
    }

    /// <summary>
    /// Needs RepairParticles, the controller and a carried object. The carried object turns
    /// RepairParticles' GameObject into the repair effect, whose ParticleSystem is cached for
    /// OnRepairHammerDown. The object is then reparented to _repairPose at zero local offset and
    /// rotation.
    /// </summary>
    public void SetRepairState()
    {

        if (RepairParticles == null || _cc == null || _cc.CarryingObject == null)
        {
            return;
        }

        SetTopPose((int)Pose.RepairHammer);
        RepairFX = _cc.CarryingObject.OnObjectUsedForRepair(RepairParticles.gameObject);
        if (RepairFX != null)
        {
            // When no effect object comes back, RepairInstance keeps its previous value.
            RepairInstance = RepairFX.GetComponent<ParticleSystem>();
        }
        _cc.HandRef = _repairPose;
        _cc.CarryingObject.transform.parent = _cc.HandRef;
        _cc.CarryingObject.transform.localPosition = Vector3.zero;
        _cc.CarryingObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    public void Wear(bool isSuccesful)
    {
        if (Animator != null)
        {
            Animator?.SetTrigger("MinionWear");
        }

        var key = isSuccesful ? AudioKey.WearSuccess : AudioKey.WearFailed;
        Singleton<AudioManager>.Instance?.PlaySFX(key, _audioSource);
    }

    public void SetIdle()
    {
        SetIdleState();
        SetSpeed(0);

    }

    /// <summary>
    /// Records co, then chooses by its type: Anvil enters the forge state and Ballista sets
    /// "IsAttacking". Ladder and any other type leave the animator unchanged.
    /// </summary>
    public void SetInteractionAnimation(CastleObject co)
    {

        if (co == null)
        {
            return;
        }

        var itemType = co.Type;

        SlowDown();

        CurrentCastleObject = co;

        switch (itemType)
        {
            case XItemTypes.Anvil:
                SetForgeState(co);
                break;
            case XItemTypes.Ladder:
                break;
            case XItemTypes.Ballista:
                SetAttackState(true);
                break;
        }
    }

    /// <summary>
    /// A carried good of any type but None takes precedence and restores the carry pose; otherwise
    /// the state set for co's type is undone. In that branch co is read unchecked, so it must be
    /// non-null.
    /// </summary>
    public void EndInteractionAnimation(CastleObject co)
    {

        if (_cc.CarryingGood != null && _cc.CarryingGood.Type != XItemTypes.None)
        {
            SetCarryState();
        }
        else
        {
            switch (co.Type)
            {
                case XItemTypes.Ladder:
                    break;
                case XItemTypes.Anvil:
                    if (forgeHammer != null)
                    {
                        forgeHammer.SetActive(false);
                    }
                    SetIdleState();
                    break;
                case XItemTypes.Ballista:
                    SetAttackState(false);
                    SetIdleState();
                    break;
                default:
                    SetIdleState();
                    break;
            }
        }

        CurrentCastleObject = null;
    }

    /// <summary>
    /// RepairHammer and ForgeHammer share the hammer pose, and Horse uses the horse pose. Every
    /// other type uses the carry pose.
    /// </summary>
    public void SetPickupAnimation()
    {
        if (_cc == null || _cc.CarryingGood == null)
        {
            return;
        }

        switch (_cc.CarryingGood.Type)
        {
            case XItemTypes.RepairHammer:
                SetHammerPose();
                break;
            case XItemTypes.ForgeHammer:
                SetHammerPose();
                break;
            case XItemTypes.Horse:
                SetBringHorse();
                break;
            default:
                SetCarryState();
                break;
        }
    }

    public void SetPutAnimation(CastleObject co)
    {

        if (co == null)
        {
            return;
        }

        var itemType = co.Type;

        SlowDown();

        switch (itemType)
        {
            case XItemTypes.ArmorMold:
            case XItemTypes.StabilityRing:
            case XItemTypes.BowMold:
            case XItemTypes.WallMold:
                if (_cc != null && _cc.CarryingObject != null)
                {
                    _cc.CarryingObject.transform.SetParent(_pourPose);
                    _cc.CarryingObject.transform.localPosition = Vector3.zero;
                    _cc.CarryingObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                }

                SetPourState(co);
                break;
            default:
                SetIdleState();
                break;
        }
    }

    public void OnRepairHammerDown()
    {
        RepairInstance?.Play();
    }

    /// <summary>
    /// Any playing HammerHit clip on the team castle's audio helper is stopped before a new one
    /// plays, so fast hits restart the sound rather than stack.
    /// </summary>
    public void OnAnvilHit()
    {
        if (CurrentCastleObject == null || _cc == null || _cc.Player == null)
        {
            return;
        }

        CurrentCastleObject.ItemObj?.TriggerAnimation();

        var audioHelper = CTeamHelper.GetTeamCastle(_cc.Player.Team).CastleAudioHelper;
        audioHelper?.StopClip(AudioKey.HammerHit);
        var source = audioHelper?.GetCastleSource();
        Singleton<AudioManager>.Instance?.PlaySFX(AudioKey.HammerHit, source);
    }

    public void HoldAnvilRope(bool val)
    {
        if (_anvilRope == null)
        {
            return;
        }
        _anvilRope.gameObject.SetActive(val);
    }

    /// <summary>
    /// A null result from OH.ActiveItem() does nothing.
    /// </summary>
    public void OnClimbEnded()
    {
        Ladder ladder = (Ladder)OH.ActiveItem();
        if (ladder != null)
        {
            ladder.OnClimbEnded();
        }
    }

    public void PlaySlapStunVFX()
    {
        _slapStun?.Play();
    }

    public void StopStunVFX()
    {
        _slapStun?.Stop();
    }

    public void PlaySlapVFX()
    {
        _slapEffect?.Play();
    }

    /// <summary>
    /// Hands RepairFX to the carried object's StopRepair and clears it, so this runs once per
    /// SetRepairState.
    /// </summary>
    public void EndRepair()
    {
        if (RepairFX == null)
        {
            return;
        }

        _cc?.CarryingObject?.StopRepair(RepairFX);
        RepairFX = null;
    }
}
