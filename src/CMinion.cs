/*
 * Base visual layer for a minion. In Awake it finds the Minion logic object among its parents,
 * registers itself there and subscribes to that object's health, readiness, hit, boost and state
 * events, answering each with animation, sound, particles or UI. Start fetches the UI panels and
 * the audio manager, and subclasses call SetDefaults to pick up the Animator and AudioSource, so
 * most methods rely on both having run. Update drives the movement animation while the unit is
 * marching, ready or moving. Equipment levels index lists of objects, hiding the previous level's
 * object and showing the new one.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AudioSource))]
public class CMinion : MonoBehaviour
{
    [SerializeField] private GameObject healthBar;
    [SerializeField] public ParticleSystem WrongWearParticles;
    [SerializeField] public ParticleSystem PowerUpParticlesRed;
    [SerializeField] public ParticleSystem PowerUpGlowRed;
    [SerializeField] public ParticleSystem PowerUpParticlesBlue;
    [SerializeField] public ParticleSystem PowerUpGlowBlue;

    /// <summary>
    /// Chosen in Awake from the red or blue set by team: team 0 gets red, and any other team gets
    /// blue.
    /// </summary>
    private ParticleSystem PowerUpParticles;
    private ParticleSystem PowerUpGlow;

    public Minion Minion;
    public GameObject HBPanel;
    public MinionProgressPanel MinionProgressPanel;
    public LocalMinionIndicatorPanel LocalMinionIndicatorPanel;
    public Animator Animator;
    public Action OnDead;
    public MinionTypes Type;
    public bool IsActive = true;
    public const float _testRunSpeed = 3.2f;
	public const float _testWalkSpeed = 0.2f;
    protected float _testHealth = 100;
    private const float _deathDelay = 2f;


    /// <summary>
    /// Current index into Armory, Weaponry and Shields; the object at that index is the one shown.
    /// </summary>
    protected int ArmorLevel;
    protected int WeaponryLevel;
    protected int ShieldLevel;

    [SerializeField] protected List<GameObject> Weaponry;
    [SerializeField] protected List<GameObject> Armory;
    [SerializeField] protected List<GameObject> Shields;

    protected AudioSource _audioSource;
    protected MinionHealthBar HealthBar;


    [SerializeField] GameObject _defaultCostume;
    [SerializeField] GameObject _body;

    public GameObject ProjectilePrefab;
    public GameObject ProjectileRef;

    public MinionIndicator Indicator;
    public LocalMinionIndicator LocalIndicator;
    protected AudioManager _audioManager;

    public GameObject DestroyedBody;

    public virtual void Start()
    {
        MinionProgressPanel = Singleton<UIManager>.Instance.MinionProgressPanel;
        LocalMinionIndicatorPanel = Singleton<UIManager>.Instance.LocalIndicatorPanel;
        _audioManager = Singleton<AudioManager>.Instance;
    }

    public virtual void Awake()
    {
        Minion = GetComponentInParent<Minion>();
        // Minion must exist in a parent; otherwise this line throws a NullReferenceException.
        Minion.SetCMinion(this);


        Minion.Events.OnHealthChanged += OnHealthChanged;
        Minion.Events.OnMinionReady += OnMinionReady;
        Minion.Events.OnHealthDecreased += OnMinionHit;
        Minion.Events.OnBoostChanged += OnBoostChanged;
        Minion.Events.OnChangeState += OnStateChange;

        PowerUpGlow = Minion.Team == 0 ? PowerUpGlowRed : PowerUpGlowBlue;
        PowerUpParticles = Minion.Team == 0 ? PowerUpParticlesRed : PowerUpParticlesBlue;


    }

    public virtual void OnMinionExit()
    {
        // On leaving, the minion takes the settings helper's panel as the parent for its health
        // bar and gets a local indicator; in a tutorial game a SendMinion tutorial action is also
        // fired.
        HBPanel = Singleton<SettingsHelper>.Instance.MinionPanel;
        LocalMinionIndicatorPanel = Singleton<UIManager>.Instance.LocalIndicatorPanel;
        SetLocalIndicator();

        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            EventManager.FireLocal<TutorialAction>(InteractionType.SendMinion, TutorialAction.Create(InteractionType.SendMinion, "", null, Minion.Type));
        }
    }

    public void OnStateChange(UnitState state)
    {
        // Only these four unit types get a progress indicator. For them, every state except Idle,
        // Dead, ExplodeDead and Ready asks the panel to create one, so this can run on each such
        // state change.
        if (Minion.Type == UnitTypes.Infantry ||
            Minion.Type == UnitTypes.Archer ||
            Minion.Type == UnitTypes.Cavalry ||
            Minion.Type == UnitTypes.SiegeWeapon)
        {
            switch (state)
            {
                case UnitState.Idle:
                case UnitState.Dead:
                case UnitState.ExplodeDead:
                case UnitState.Ready:
                    break;
                default:
                    SetIndicator();
                    break;
            }
        }
    }


    void OnDestroy()
    {
	}

    public void OnBoostChanged(bool boost)
    {
        if (boost)
        {
            // Either team's effects may be unassigned, hence the null-conditional calls; true
            // starts both effects and false stops them.
            PowerUpParticles?.Play();
            PowerUpGlow?.Play();
        }
        else
        {
            PowerUpParticles?.Stop();
            PowerUpGlow?.Stop();
        }
    }

    private void OnMinionReady()
    {
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.MinionReady, _audioSource);
    }

    private void OnHealthChanged(float health)
    {
        // The health bar exists only after SetHealthBar, so health changes before then are
        // dropped; SetHealthBar pushes the current health when it creates the bar.
        if (HealthBar != null)
        {
            HealthBar.SetHealth(health);
        }
    }

    public virtual void SetDefaults()
    {
        Animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
    }

    public virtual void SetHealthBar()
    {
        // Creates the bar only once, under HBPanel, so HBPanel must be set first; OnMinionExit
        // fills it from the settings helper.
        if (HealthBar == null)
        {
            GameObject hbGO = Resources.Load("Shared/Ui/MinionHealthBar") as GameObject;
            HealthBar = Instantiate(hbGO, HBPanel.transform).GetComponent<MinionHealthBar>();

            HealthBar.SetMinion(this);
            OnHealthChanged(Minion.Health);
        }
    }

    public virtual void SetIndicator()
    {
        MinionProgressPanel.CreateIndicator(this);
    }

    public void SetLocalIndicator()
    {
        LocalMinionIndicatorPanel.Create(this);
    }


    public virtual void Attack()
    {
        // The this == null check uses Unity's overloaded equality, which is true once the
        // component is destroyed, so a late call after death does nothing.
        if (this == null || gameObject == null || Animator == null) return;
        Animator?.SetFloat("MoveSpeed", 0f);
        Animator?.SetTrigger("Attack");
        PlayAttackSFX();
    }

    public virtual void StartAttack()
    {

    }

    public virtual void EndAttack()
    {

    }


    public virtual void Idle()
    {
        Animator.SetFloat("MoveSpeed", 0f);
    }

    public virtual void Move()
    {
        // Mirrors the Minion's current Velocity; cavalry overrides this with a fixed speed.
        Animator.SetFloat("MoveSpeed", Minion.Velocity);
    }

    public void SpawnProjectile()
    {
        Minion.SpawnProjectile();
    }


    public virtual void Update()
    {
        // Once the game has ended, movement animation stops updating; with no GameManager
        // instance, the check is skipped and movement goes on.
        if (Singleton<GameManager>.Instance != null &&  Singleton<GameManager>.Instance.GameData.IsGameEnded)
            return;
        if (Minion != null)
        {
            // In any other state, such as Attacking, Move is not called, so MoveSpeed keeps
            // whatever Attack or Idle last set, which is 0 after an attack.
            if (Minion.State == UnitState.Marching || Minion.State == UnitState.Ready  || Minion.State == UnitState.Moving)
            {
                Move();
            }
        }
    }

    public virtual void Die(bool explode)
    {
        // _audioManager is only set in Start, hence the null-conditional call.
        _audioManager?.PlayWarSFX(AudioKey.MinionDeath, _audioSource);
        Animator.SetBool("IsAttacking", false);
        Animator.SetTrigger("IsDead");
        IsActive = false;



        if (explode)
        {
            foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>()) smr.enabled = false;
            foreach (var smr in GetComponentsInChildren<MeshRenderer>()) smr.enabled = false;
            // _body is hidden as well as the renderers; when explode is false, only the animation
            // and the IsActive flag change.
            _body.gameObject.SetActive(false);
            Explode();

        }
    }
    [ContextMenu("Exlpode")]
    public void Explode()
    {


        // Spawns the shared broken-body prefab at this unit's position and tags it, then pushes
        // each child rigidbody outward with force 200.
        GameObject explode = Instantiate(Singleton<ResourceHelper>.Instance.ExplodeBody);
        explode.transform.position = transform.position;
        explode.tag = "Victom";

        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rigidbodies)
        {
            // The force is centred on the unit's position with a radius of 2.
            rb.AddExplosionForce(200, transform.position, 2f);
        }
    }

    public virtual void DestroyMinion()
    {
        StartCoroutine(nameof(DeathRoutine));
    }

    private IEnumerator DeathRoutine()
    {
        // The 2.5 second wait lets the death play before the object, its health bar and its local
        // indicator are destroyed.
        yield return new WaitForSeconds(2.5f);
        Destroy(gameObject);

        if (HealthBar != null)
        {
            Destroy(HealthBar.gameObject);
        }

        if (LocalIndicator != null)
        {
            Destroy(LocalIndicator.gameObject);
        }
    }


    public virtual void Equip(XEquipment item)
    {
        // item.Level indexes the matching list directly, so each list needs an entry for every
        // level used, and the object at Level minus 1 is hidden first. For example, a Sword at
        // level 2 hides Weaponry[1] and shows Weaponry[2]; at level 0 nothing is hidden.
        switch (item.Type)
        {
            case XItemTypes.Shield:
                // Archers take no shields.
                if (this is CArcher)
                    return;

                ShieldLevel = item.Level;

                if (ShieldLevel > 0)
                {
                    Shields[ShieldLevel - 1].SetActive(false);
                }

                Shields[ShieldLevel].SetActive(true);
                break;
            case XItemTypes.Sword:
                WeaponryLevel = item.Level;
                if (WeaponryLevel > 0)
                {
                    Weaponry[WeaponryLevel - 1].SetActive(false);
                }

                Weaponry[WeaponryLevel].SetActive(true);
                break;
            case XItemTypes.Arbalet:
                WeaponryLevel = item.Level;
                if (WeaponryLevel > 0)
                {
                    Weaponry[WeaponryLevel - 1].SetActive(false);
                }

                Weaponry[WeaponryLevel].SetActive(true);
                break;
            // Armour level 0 swaps the default costume for the body instead of hiding an earlier
            // armour, and an archer also gets its bag.
            case XItemTypes.Armor:
                ArmorLevel = item.Level;
                if (ArmorLevel > 0)
                {
                    Armory[ArmorLevel - 1].SetActive(false);
                }
                else
                {
                    _defaultCostume.SetActive(false);
                    _body.SetActive(true);

                    if (this is CArcher)
                    {
                        ((CArcher)this).EquipBag();
                    }
                }

                Armory[ArmorLevel].SetActive(true);
                break;
            // Only cavalry reacts to a horse item; other types ignore it.
            case XItemTypes.Horse:
                if (this is CCavalry)
                    ((CCavalry)this).EquipHorse(item.Level);
                break;
            // These item types change nothing on the minion's visuals.
            case XItemTypes.Rubbish:
            case XItemTypes.DisposeLever:
            case XItemTypes.Ladder:
            case XItemTypes.Ballista:
                break;
        }
    }

    public void OnArmorUpgrade()
    {
        // Siege weapons skip the gear lists.
        if (this is CSiegeWeapon) return;

        // Steps up one level and stops at the last entry: with three armours, the level goes 0, 1,
        // 2, and further calls do nothing.
        if (ArmorLevel < Armory.Count - 1)
        {
            Armory[ArmorLevel].SetActive(false);
            ArmorLevel++;
            Armory[ArmorLevel].SetActive(true);
        }
    }

    public virtual void OnWeaponUpgrade()
    {
        if (this is CSiegeWeapon) return;

        if (WeaponryLevel < Weaponry.Count - 1)
        {
            Weaponry[WeaponryLevel].SetActive(false);
            WeaponryLevel++;
            Weaponry[WeaponryLevel].SetActive(true);
        }
    }

    public virtual void OnShieldUpgrade()
    {
        if (this is CSiegeWeapon) return;

        if (ShieldLevel < Shields.Count - 1)
        {
            Shields[ShieldLevel].SetActive(false);
            ShieldLevel++;
            Shields[ShieldLevel].SetActive(true);
        }
    }

    public virtual void PlayAttackSFX()
    {
    }

    private void OnMinionHit()
    {
        // Plays on every health decrease event.
        Singleton<AudioManager>.Instance.PlayWarSFX(AudioKey.MinionDamage, _audioSource);
    }

    public void OnWrongWear()
    {
        if (WrongWearParticles != null)
        {
            WrongWearParticles.Play();
        }
        PlayWrongWearSFX();
    }

    public void PlayWrongWearSFX()
    {
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.MinionCry, _audioSource);
    }


    /// <summary>
    /// Starts the same 2.5 second destruction routine as DestroyMinion.
    /// </summary>
    public void DeathHandling(Animator animator)
    {
        StartCoroutine(nameof(DeathRoutine));
    }
}
