/*
 * Server-driven combat unit. On the server, FixedUpdate picks a target, steers a NavMeshAgent
 * toward it, and on arrival switches to Attacking, where GiveDamageRoutine runs on a repeating
 * timer. Most stats are SyncVars, each with a Network* property. Where a hook is declared, the
 * setter calls that hook itself when the value changes, and the hooks pass changes on to
 * UnitEvents for presentation. The server must call SetAsReady before any movement happens,
 * because it creates the agent, picks the first target and sets _isReady. Boost multiplies stats
 * and keeps the unboosted values so a later deboost can restore them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JallaRia;
using Mirror;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Unit : NetworkBehaviour
{
    [Header("UNIT PROPERTIES"), SyncVar]
    public String UnitID;
    public String NetworkUnitID { get => UnitID; set => UnitID = value; }
    [SyncVar(hook = nameof(HandleAssign))]
    public UnitTypes Type;
    /// <summary>
    /// The setter compares the old and new value and calls HandleAssign only on a real change, so
    /// the side that sets the value also sees the hook, not just remote clients.
    /// </summary>
    public UnitTypes NetworkType { get => Type; set { var old = Type; Type = value; if (old != value) HandleAssign(old, value); } }
    [SyncVar]
    public UnitTypes OldType;
    [SyncVar(hook = nameof(HandleHealth))]
    public float Health;
    public float NetworkHealth { get => Health; set { var old = Health; Health = value; if (old != value) HandleHealth(old, value); } }
    [SyncVar]
    public float MaxHealth;
    public float NetworkMaxHealth { get => MaxHealth; set => MaxHealth = value; }
    [SyncVar]
    public float Speed;
    public float NetworkSpeed { get => Speed; set => Speed = value; }
    [SyncVar]
    public float Range;
    public float NetworkRange { get => Range; set => Range = value; }
    [SyncVar]
    public float Damage;
    public float NetworkDamage { get => Damage; set => Damage = value; }
    [SyncVar]
    public float AttackSpeed;
    public float NetworkAttackSpeed { get => AttackSpeed; set => AttackSpeed = value; }
    [SyncVar]
    public float AttackAnimationSpeed;
    public float NetworkAttackAnimationSpeed { get => AttackAnimationSpeed; set => AttackAnimationSpeed = value; }
    [SyncVar(hook = nameof(HandleLevel))]
    public int Level;
    public int NetworkLevel { get => Level; set { var old = Level; Level = value; if (old != value) HandleLevel(old, value); } }
    [SyncVar]
    public int Team;
    public int NetworkTeam { get => Team; set => Team = value; }
    [SyncVar]
    public bool isStatic;
    [SyncVar(hook = nameof(HandleState))]
    public UnitState State;
    public UnitState NetworkState { get => State; set { var old = State; State = value; if (old != value) HandleState(old, value); } }
    [SyncVar]
    public float Distance;
    public float NetworkDistance { get => Distance; set => Distance = value; }
    [SyncVar]
    public float ViewRadius;
    public float NetworkViewRadius { get => ViewRadius; set => ViewRadius = value; }
    [SyncVar]
    public bool Arrived;
    public bool NetworkArrived { get => Arrived; set => Arrived = value; }
    [SyncVar]
    public float Velocity;
    public float NetworkVelocity { get => Velocity; set => Velocity = value; }
    [SyncVar(hook = nameof(NickNameHandler))]
    public String NickName;
    public String NetworkNickName { get => NickName; set { var old = NickName; NickName = value; if (old != value) NickNameHandler(old, value); } }
    public readonly SyncList<XEquipment> Equipments = new SyncList<XEquipment>();
    [SyncVar]
    public float DummyMoveSpeed;
    public float NetworkDummyMoveSpeed { get => DummyMoveSpeed; set => DummyMoveSpeed = value; }
    [SyncVar]
    public float AgentRadius;
    public float NetworkAgentRadius { get => AgentRadius; set => AgentRadius = value; }
    [SyncVar(hook = nameof(HandleBoost))]
    public Boolean Boosted;
    public Boolean NetworkBoosted { get => Boosted; set { var old = Boosted; Boosted = value; if (old != value) HandleBoost(old, value); } }
    [SyncVar(hook = nameof(HandleGhost))]
    public bool IsGhost;
    public bool NetworkIsGhost { get => IsGhost; set { var old = IsGhost; IsGhost = value; if (old != value) HandleGhost(old, value); } }
    
    [SyncVar]
    public float TPX;
    public float NetworkTPX { get => TPX; set => TPX = value; }
    [SyncVar]
    public float TPZ;
    public float NetworkTPZ { get => TPZ; set => TPZ = value; }

    [SerializeField]
    public Transform Target;
    /// <summary>
    /// FixedUpdate reads indices 0 and 1, so on clients this list needs at least two entries: the x
    /// positions of the two exits, with team 0 heading for ExitX[1] and the other team for
    /// ExitX[0].
    /// </summary>
    public List<float> ExitX;
    [Space(20f)]
    public LayerMask TargetLayer;
    public Transform DefaultTarget;
    [Header("HELPERS")]
    public UnitEvents Events;
    public DummyEvents Helper;
    public float Price;
    private NavMeshAgent _agent;
    private bool _isReady;
    private Vector3 _prevPos;
    [SerializeField]
    private NavMeshObstacle _obstacle;
    /// <summary>
    /// Holds the multipliers that were last applied; on deboost they are zeroed.
    /// </summary>
    private XBooster _booster;
    public bool Deboosting;
    /// <summary>
    /// The default* fields keep the stats captured at the moment a boost is applied; the else
    /// branch of Boost writes them back.
    /// </summary>
    private float defaultSpeed;
    private float defaultMaxHealth;
    private float defaultHealth;
    private float defaultAttackSpeed;
    private float defaultDamage;
    private float defaultRange;
    public bool IsFirstTarget;
    public float Position;
    public bool InWarZone;


    /// <summary>
    /// Subscribes to the local death broadcasts so this unit learns when its current target dies,
    /// then gives itself a fresh ID and the Idle state.
    /// </summary>
    public virtual void Awake()
    {
        _prevPos = transform.position;
        _booster = new XBooster();
        Events = GetComponent<UnitEvents>();
        Helper = GetComponent<DummyEvents>();

        EventManager.SubscribeLocal<string>(LocalActionTypes.UnitDied, UnitDead);
        EventManager.SubscribeLocal<string>(LocalActionTypes.CharacterDied, CharacterDead);

        SetDefaults();
    }

    /// <summary>
    /// Multiplies stats by the booster, e.g. Damage 10 with booster.Damage 1.5 becomes 15.
    /// Deboosting writes back the values captured at the last boost, so a boost has to come before
    /// it.
    /// </summary>
    public void Boost(XBooster booster, bool isBoosted)
    {
        NetworkBoosted= isBoosted;
       
        if (Boosted)
        {
            defaultSpeed = Speed;
            defaultAttackSpeed = AttackSpeed;
            defaultDamage = Damage;
            _booster.Damage = booster.Damage;
            _booster.AttackSpeed = booster.AttackSpeed;
            _booster.MoveSpeed = booster.MoveSpeed;
            // Only archers and siege weapons have their range scaled and restored.
            if (Type == UnitTypes.Archer || Type == UnitTypes.SiegeWeapon)
            {
                defaultRange = Range;
                _booster.Range = booster.Range;
                NetworkRange = Range * _booster.Range;
            }

            NetworkDamage = Damage * _booster.Damage;
            NetworkAttackSpeed = AttackSpeed * _booster.AttackSpeed;
            NetworkSpeed = Speed * _booster.MoveSpeed;
        }
        else
        {
            if (Type == UnitTypes.Archer || Type == UnitTypes.SiegeWeapon)
            {
                NetworkRange = defaultRange;
                _booster.Range = 0;
            }

            NetworkDamage = defaultDamage;
            NetworkAttackSpeed = defaultAttackSpeed;
            NetworkSpeed = defaultSpeed;
           _booster.Damage = 0;
            _booster.AttackSpeed = 0;
            _booster.MoveSpeed = 0;
        }
    }

    /// <summary>
    /// Compares the dead unit's ID with the current target's UnitID and raises OnTargetDestroyed
    /// only when they match; targets without a Unit component are ignored.
    /// </summary>
    void UnitDead(string unitID)
    {
        if (Target && Target.GetComponent<Unit>())
        {
            if (unitID == Target.GetComponent<Unit>().UnitID)
            {
                Events.OnTargetDestroyed?.Invoke(unitID);
            }
        }
    }

    /// <summary>
    /// Same check as UnitDead, for a target that is a Player, matched by PlayerId.
    /// </summary>
    void CharacterDead(string playerID)
    {
        if (Target && Target.GetComponent<Player>())
        {
            if (playerID == Target.GetComponent<Player>().PlayerId)
            {
                Events.OnTargetDestroyed?.Invoke(playerID);
            }
        }
    }

    [ClientRpc]
    public void EquiptItem(XEquipment item)
    {
        // Equip RPCs that arrive before the game has loaded are dropped.
        if (!CPlayerHelper.GameIsLoadad())
            return;

        Events.OnEquip(item);
    }

    [TargetRpc]
    public void EquiptItem(NetworkConnectionToClient cnn, string str)
    {
        // The payload is MinionData JSON. It is applied only when its UnitId matches this unit.
        // The type is replayed with Unsetted as the old value, then every listed equipment is sent
        // to OnEquip.
        var data = JsonConvert.DeserializeObject<MinionData>(str);
        if (data.UnitId == UnitID)
        {
            HandleAssign(UnitTypes.Unsetted, data.Type);
            var items = data.Equipments;
            foreach (var i in items)
            {
                Events.OnEquip(i);
            }
        }
    }

    #region Move Functions

    /// <summary>
    /// Editor aid: a red sphere shows ViewRadius, and a yellow line and arrow point at the current
    /// target.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, ViewRadius);
        if (Target != null)
        {
            Gizmos.color = Color.yellow;
            JallaRia.Utils.ForGizmo(transform.position, transform.forward, .25f, 20f);
            Gizmos.DrawLine(transform.position, Target.position);
        }
    }

    private void FixedUpdate()
    {
        // Once the game has ended, coroutines stop and the repeating damage call is cancelled; the
        // following check then leaves the method every tick.
        if (GameServerManager.Instance != null)
            if (GameServerManager.Instance.GameData.IsGameEnded)
            {
                StopAllCoroutines();
                CancelInvoke(nameof(GiveDamageRoutine));
            }

        if (GameServerManager.Instance != null)
            if (GameServerManager.Instance.GameData.IsGameEnded)
            {
                return;
            }


        // A server unit with no agent (a static unit, or one that is not yet ready) reports
        // DummyMoveSpeed as its velocity unless it is Idle.
        if (isServer && _agent == null)
        {
            NetworkVelocity = State == UnitState.Idle ? 0 : DummyMoveSpeed;
            _prevPos = transform.position;
        }

        if (isClient)
        {
            // Progress toward the enemy exit, from 0 to 1. Example: ExitX = [0, 20], Team 0, x =
            // 15 gives a total of 20 and a distance to exit of 5, so Position = 1 - 5/20 = 0.75.
            // The value is clamped at 0 when the unit is farther away than the full span.
            float totalDistance = MathF.Abs(ExitX[0] - ExitX[1]);
            float distanceToExit = MathF.Abs(transform.position.x - (Team == 0 ? ExitX[1] : ExitX[0]));
            Position = Mathf.Max(1f - (distanceToExit / totalDistance), 0);
        }

        // Only a ready, living server unit with an agent goes on to the steering logic. Dead units
        // also stop their repeating attack here.
        if (!isServer || !_isReady || _agent == null || State == UnitState.Dead || State == UnitState.ExplodeDead)
        {
            if (State == UnitState.Dead || State == UnitState.ExplodeDead)
                CancelInvoke(nameof(GiveDamageRoutine));

            return;
        }

        NetworkVelocity = _agent != null && _agent.enabled ? _agent.velocity.magnitude : 0;

        // While attacking, the target is kept unless it is a minion that has died or a player
        // inside the war zone. In every other state a new target is picked on each physics tick.
        if (State == UnitState.Attacking && Target != null)
        {
            var minion = Target.GetComponent<Minion>();
            var player = Target.GetComponent<Player>();

            if (minion != null)
            {
                if (minion.State == UnitState.Dead || minion.State == UnitState.ExplodeDead)
                {
                    Target = FindTarget();
                }
            }

            if (player != null)
            {
                if (player.InWarZone)
                {
                    Target = FindTarget();
                }
            }
        }
        else
            Target = FindTarget();

        // On arrival the target's x and z are recorded, and the agent is swapped for the
        // NavMeshObstacle so other agents route around this stationary unit.
        NetworkArrived = IsArrived();
        if (Arrived)
        {
            NetworkTPX = Target.position.x;
            NetworkTPZ= Target.position.z;
            _obstacle.gameObject.SetActive(true);
            _agent.enabled = false;
            return;
        }

        _obstacle?.gameObject.SetActive(false);
        _agent.enabled = true;
        _agent.speed = Speed;

        // Siege weapons accelerate at 5 and all other types at 1.
        if (Type != UnitTypes.SiegeWeapon)
            _agent.acceleration = 1f;
        else
            _agent.acceleration = 5f;


        _agent.destination = Target.position;
    }

    [Server]
    private void SetDefaults()
    {
        // Each unit gets a new GUID as its network-wide ID, which the death events compare
        // against.
        NetworkUnitID = Guid.NewGuid().ToString();
        SetState(UnitState.Idle);
        _obstacle = transform.GetComponentInChildren<NavMeshObstacle>();
    }

    [Server]
    public void SetState(UnitState state)
    {
        NetworkState = state;
    }

    [Server]
    public void SetAsReady()
    {
        // Static units get no agent, so FixedUpdate never steers them. Agent stoppingDistance is
        // copied from Range only once here, so later Range changes such as boosts do not move it.
        if (!isStatic)
        {
            _agent = gameObject.AddComponent<NavMeshAgent>();
            _agent.enabled = true;
            _agent.radius = AgentRadius;
            _agent.baseOffset = 0.16f;
            _agent.stoppingDistance = Range;
        }

        SetState(UnitState.Exit);
        // The first destination is a random middle reference point. FindTarget and
        // SetDefaultTarget keep returning it until IsFirstTarget is cleared.
        DefaultTarget = SetFirstMiddleTarget();
        _isReady = true;
    }

    [Server]
    Boolean IsArrived()
    {
        // The arrival threshold is stoppingDistance plus 1 for siege weapons or 0.4 for other
        // types. Example: a non-siege unit with Range 2 counts as arrived within 2.4.
        NetworkDistance = Vector3.Distance(Target.position, transform.position);
        float offset = 1f;
        if (Type != UnitTypes.SiegeWeapon)
            offset = .4f;

        if (Distance <= _agent.stoppingDistance + offset)
        {
            var lookPosition = Target.position;
            lookPosition.y = transform.position.y;
            transform.LookAt(lookPosition);

            // Reaching a middle reference is not an attack: it clears IsFirstTarget and reports
            // not arrived, so the next FindTarget moves on to a castle wall.
            if (Target.GetComponent<MiddleRefContainer>() != null)
            {
                IsFirstTarget = false;
                return false;
            }

            if (State != UnitState.Attacking)
            {
                SetState(UnitState.Attacking);
                // The first hit and each later hit come every AttackSpeed + AttackAnimationSpeed
                // seconds, e.g. 1 + 0.5 gives a hit every 1.5 s.
                InvokeRepeating(nameof(GiveDamageRoutine), AttackSpeed + AttackAnimationSpeed, AttackSpeed + AttackAnimationSpeed);
            }

            return true;
        }
        else
        {
            // A target that moves out of range ends the attack, restarts the agent and stops the
            // repeating hits.
            if (State == UnitState.Attacking)
            {
                SetState(UnitState.Moving);
                CancelInvoke(nameof(GiveDamageRoutine));
                _agent.enabled = true;
            }
        }

        // Heading for a castle or middle reference counts as Marching rather than Moving.
        if (Target.tag == "Castle" || Target.tag == "MiddleRef")
            SetState(UnitState.Marching);

        return false;
    }

    [Server]
    public Transform FindTarget()
    {
        // Colliders in ViewRadius are kept only if they are on TargetLayer, then sorted nearest
        // first.
        var targets = Physics.OverlapSphere(transform.position, ViewRadius);
        targets = targets.Where(x => x.gameObject.layer == TargetLayer.ToLayer()).ToArray();
        targets = targets.OrderBy(x => Vector3.Distance(x.transform.position, transform.position)).ToArray();

        // Only the nearest hit decides the result. A nearest Player sends the unit to its default
        // target. A nearest Unit is chased only if it is in the war zone; otherwise the default
        // target is used even if farther units qualify. Any hit clears IsFirstTarget.
        if (targets.Length > 0)
        {
            IsFirstTarget = false;
            if (targets[0].GetComponent<Player>() != null)
            {
                return SetDefaultTarget();
            }
            else
            {
                var unit = targets[0].GetComponent<Unit>();
                if(unit!=null && unit.InWarZone)
                    return targets[0].transform;
            }
        }

        return SetDefaultTarget();
    }

    [Server]
    public void GiveDamageRoutine()
    {
        if (Target)
        {
            var damage = Damage;
            Boolean isSiegeAttack = false;
            // A siege weapon hitting another unit deals a third of its damage, rounded to a whole
            // number (10 gives 3, 20 gives 7), and the hit is passed on as an explode hit.
            if (Type==UnitTypes.SiegeWeapon && Target.GetComponent<Unit>()!=null)
            {
                isSiegeAttack = true;
                damage=Convert.ToInt32(damage / 3f);
            }

            TakeDamage(Target.GetComponent<Damageable>(), damage, isSiegeAttack);
        }
        else
        {
            // With no target, the hit falls on DefaultTarget at full damage and OnUnitHit is
            // raised first.
            if (DefaultTarget != null)
            {
                Events.OnUnitHit(Damage);
                TakeDamage(DefaultTarget.GetComponent<Damageable>(), Damage, false);
            }
        }
    }

    [Server]
    public virtual void TakeDamage(Damageable damageable, float damage, bool explode = false)
    {
        // The damage is applied to the receiver, then the clients are notified with this unit's
        // own ID as the attacker.
        damageable.TakeDamageAction(damage, explode);
        this.ActivateTakeDamage(this.UnitID, damage);
    }

    [Server]
    public Transform SetFirstMiddleTarget()
    {
        IsFirstTarget = true;
        var middles = Object.FindObjectsOfType<MiddleRefContainer>();
        // Random.Range with ints excludes the upper bound, so every container can be picked. If
        // none exist, indexing middles throws.
        int index = Random.Range(0, middles.Length);
        return middles[index].transform;
    }

    [Server]
    public Transform SetDefaultTarget()
    {
        // After the first target, the default is the nearest attackable castle wall of another
        // team, falling back to DefaultTarget when there is none.
        if (!IsFirstTarget)
            return Object.FindObjectsOfType<CastleWall>()
                .Where(x => x.GameCastle.Team != Team && x.Attackable).ToList().OrderBy(x =>
                    Vector3.Distance(x.transform.position, transform.position)).FirstOrDefault()?.transform ?? DefaultTarget;
        return DefaultTarget;
    }

    #endregion

    #region Game Events

    [Server]
    public void Die(bool explode = false)
    {
        // A unit that never marched (a placeholder on the wear slot) has no agent.
        if (_agent != null) _agent.enabled = false;
        SetState(explode ? UnitState.ExplodeDead : UnitState.Dead);
        // The dead layer and the removed collider take the body out of the layer-filtered sphere
        // query in FindTarget.
        gameObject.layer = Singleton<SettingsHelper>.Instance.NpcDeadLayer.ToLayer();
        Destroy(GetComponent<CapsuleCollider>());
        EventManager.FireLocal<string>(LocalActionTypes.UnitDied, UnitID);
        StopCoroutine(nameof(GiveDamageRoutine));

        // Income goes to the opposing team. Example: Price 50 at an active income percentage of 40
        // gives 20 coins.
        float percentage = Singleton<GameScenario>.Instance.Game.ActiveIncomePercentage / 100f;
        int income = Convert.ToInt32(Price * percentage);
        Singleton<EconomyHelper>.Instance.AddCoin(Team == 0 ? 1 : 0, income);

        // A level-3 armor on the dead unit advances Blacksmith for the opposing team; every death
        // advances MonsterHunter for it.
        if (Equipments.FirstOrDefault(x => x.Type == XItemTypes.Armor && x.Level == 3) != null)
            Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.Blacksmith, Team == 0 ? 1 : 0);

        Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.MonsterHunter, Team == 0 ? 1 : 0);
    }

    [Server]
    public void Fall()
    {
        // Sinks the unit to y = -4 over one second, then destroys the object.
        transform.DOMoveY(-4, 1).OnComplete(() => { Destroy(this.gameObject); });
    }

    [ClientRpc]
    public void ActivateTakeDamage(string unitId, float damage)
    {
    }

    #endregion

    #region SyncVar Hooks

    [Client]
    public void HandleAssign(UnitTypes o, UnitTypes n)
    {
        Events.OnAssigned(o, n);
    }

    [Client]
    public void HandleHealth(float o, float n)
    {
        // HealthChanged runs on every change; OnHealthDecreased runs only when health drops.
        Events.HealthChanged(n);
        if (o > n)
        {
            Events.OnHealthDecreased?.Invoke();
        }
    }

    [Client]
    public void HandleState(UnitState o, UnitState n)
    {
        Events.OnStateChanged(o, n);
    }

    [Client]
    public void HandleGhost(bool o, bool n)
    {
        Events.OnGhostChanged(o, n);
    }

    [Client]
    public void HandleBoost(bool o, bool n)
    {
        Events.OnBoostChange(o, n);
    }

    [Client]
    public void HandleLevel(int o, int n)
    {
        // The current Type is sent along so listeners can tell which unit kind levelled.
        Events.OnLevelChanged(Type, o, n);
    }

    [ClientRpc]
    public virtual void WrongWear(String playerId, String unitId, String assetId, int team)
    {
        if (!CPlayerHelper.GameIsLoadad())
            return;

        // Only clients on the given team refresh the first soldier panel in the queue; other
        // clients do nothing.
        if (Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            var panel = QueuePanel.Instance.soldierPanels.FirstOrDefault();
            if (panel != null)
            {
                panel.Clean();
                panel.UpdatePanel();
            }
        }
    }

    [Client]
    public void NickNameHandler(String o, String n)
    {
        Events.NickNameChange(o, n);
    }

    #endregion
}
