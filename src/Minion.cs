/*
 * A networked unit that turns events raised on its Events object into visuals and combat. On
 * clients it first shows a themed dummy placeholder, later replaced by the unit's model when
 * MinionCreated runs; on the server a siege weapon skips that stage and leaves at once. Attacks
 * repeat on a timer between AttackStarted and AttackEnded, each one handled by the CMinion visual,
 * and ranged units launch projectiles along a quadratic Bezier arc. SetData copies a unit
 * declaration into the synced stats.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;
using Random = UnityEngine.Random;


public class Minion : Unit
{
    [HideInInspector]
    public Vector2 offset;
    [HideInInspector]
    public UIPosition uiPos;
    public float TopBezierPoint;
    public bool isRanged;
    public bool ChildCreated;
    [SerializeField]
    private CMinion _cMinion;

    [SerializeField]
    protected GameObject _projectilePrefab;
    [SerializeField]
    protected GameObject _projectileRef;
    /// <summary>
    /// Number of steps along the projectile arc; each step adds 1 divided by this value to the
    /// ratio.
    /// </summary>
    protected float TrajectorySmoothness = 30;
    private Vector3 _targetPos;
    private ParticleSystem _particleSystem;
    private GameObject _namePanel;

    public void Start()
    {
    
        // All handlers are attached before the events below are raised, so Start's own calls reach
        // them.
        Events.OnDummyCreated += DummyCreated;
        Events.OnMinionCreated += MinionCreated;
        Events.OnMinionTrash += MinionTrash;
        Events.OnMinionReady += MinionReady;
        Events.OnMinionExit += MinionExit;
        Events.OnAttackStarted += AttackStarted;
        Events.OnAttackEnded += AttackEnded;
        Events.OnEquipItem += EquipItem;
        Events.OnNickNameChanged += OnNickNameChange;
        Events.OnDead += Dead;

        // On the server a siege weapon is hidden as a ghost and starts its leave path right away.
        if (Type == UnitTypes.SiegeWeapon && isServer)
        {
            NetworkIsGhost = true;
            Leave();
        }

        // Other units get the dummy placeholder on clients; siege weapons build their model
        // directly.
        if (Type != UnitTypes.SiegeWeapon && isClient)
            Events.OnDummyCreate();

        if (Type == UnitTypes.SiegeWeapon && isClient)
            MinionCreated(Type);
            
        Events.OnStateChanged(UnitState.Idle, State);

    }

    public void MinionTrash()
    {
        // Destroy takes effect at the end of the frame, so the new default model is added while
        // the old children still exist.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        CreateDefaultMinion().Cry();
    }

    public void Leave()
    {
        // When the siege path tween ends, the unit is marked ready and the exit handlers run.
        Helper.SiegeWeaponLeave(() => {

            SetAsReady();
            Events.OnMinionExit?.Invoke();

        });
            
    }

    public void Dead(bool explode)
    {
        // Nothing to animate until a CMinion has been set.
        if(_cMinion == null)
            return;

        _cMinion.Die(explode);

        if (_namePanel != null)
            Destroy(_namePanel);
    }

    void OnDestroy()
    {
        if (_namePanel != null)
            Destroy(_namePanel);
    }

    public void OnNickNameChange(string nickName)
    {
        // Kept so Dead and OnDestroy can remove the panel.
        _namePanel = Singleton<UIManager>.Instance.MainPanel.SetNamePanel(nickName, transform, false, true).gameObject;
    }

    public void EquipItem(XEquipment item)
    {
        _cMinion.Equip(item);
    }

    public void SetRanged(UnitTypes type)
    {
    }

    public void SetCMinion(CMinion cminion)
    {
        _cMinion = cminion;
    }

    [ClientRpc]
    public override void WrongWear(string playerId, string unitId, string assetId, int team)
    {
        // Ignored until the local game has loaded; the unitId check leaves other units' calls
        // alone.
        if (!CPlayerHelper.GameIsLoadad())
            return;

        if (UnitID == unitId)
        {
            base.WrongWear(playerId, unitId, assetId, team);

            var m = GetComponentInChildren<CMinion>();
            if (m != null)
                m.OnWrongWear();

            var item = Singleton<PGHelper>.Instance.Get(assetId);
            EventManager.FireLocal<PlayerAction>(LocalActionTypes.MinionWrongWear, PlayerAction.Create(null, item, playerId, team));
        }
    }

    protected virtual void AttackStarted()
    {
        // Archers and siege weapons are always ranged; other types keep whatever isRanged was set
        // to.
        if (Type == UnitTypes.Archer || Type == UnitTypes.SiegeWeapon)
        {
            isRanged = true;
        }

        if (isRanged)
        {
            // Projectile prefab and spawn point come from the current visual child, so they follow
            // model swaps.
            var cMinion = GetComponentInChildren<CMinion>();
            if (cMinion != null)
            {
                _projectilePrefab = cMinion.ProjectilePrefab;
                _projectileRef = cMinion.ProjectileRef;
                if (cMinion.Type == MinionTypes.SiegeWeapon)
                    _particleSystem = cMinion.GetComponent<CSiegeWeapon>().ExplosionParticles;
            }
        }

        float atkSpeed = GameScenario.GetMinionDecleration(Type, Team).AttackSpeed;

        float atkAnimationTime = GameScenario.GetMinionDecleration(Type, Team).AttackAnimationTime;

        // One attack per cycle of attack speed plus animation time; example: 1.5 and 0.5 give one
        // attack every 2 seconds, the first at once.
        var totalTime = atkSpeed + atkAnimationTime;

        InvokeRepeating("RepeatAttack", 0, totalTime);
        _cMinion?.StartAttack();
    }

    public virtual void AttackEnded()
    {
        CancelInvoke("RepeatAttack");
        _cMinion?.EndAttack();
    }

    protected virtual void RepeatAttack()
    {
        // The loop stops itself once the unit has no health, even without AttackEnded.
        if (Health <= 0)
        {
            CancelInvoke("RepeatAttack");
            return;
        }
        _cMinion?.Attack();
    }

    public void SpawnProjectile()
    {
        if (isRanged)
        {
            // TPX and TPZ give the target on the ground plane.
            _targetPos = new Vector3(TPX, 0.5f, TPZ);
            GameObject newProjectile = Instantiate(_projectilePrefab, _projectileRef.transform.position,
                    _projectileRef.transform.rotation);
            // The target is lifted to the spawn point's height, so the arc starts and ends at the
            // same height.
            _targetPos.y = _projectileRef.transform.position.y;
            var path = ReturnBezierPoints(_projectileRef.transform.position, _targetPos);
            var projectile = newProjectile.GetComponent<Projectile>();
            projectile.SetParticles(_particleSystem);
            var atkAnimationTime = GameScenario.GetMinionDecleration(Type, Team).AttackAnimationTime;
            // The travel distance is measured from the unit, not from the spawn point; Projectile
            // turns it into the flight time.
            projectile.Init(path, atkAnimationTime, Vector3.Distance(transform.position, _targetPos));
        }
    }

    /// <summary>
    /// Quadratic Bezier sampled by repeated lerps: two points along the tangent lines, then a lerp
    /// between them. The control point sits above the midpoint at TopBezierPoint, so the peak lies
    /// half way between the endpoints' height and it: starting at height 1 with TopBezierPoint 5,
    /// the middle sample is at 0.25·1 + 0.5·5 + 0.25·1 = 3.
    /// </summary>
    private List<Vector3> ReturnBezierPoints(Vector3 startPoint, Vector3 endPoint)
    {
        List<Vector3> points = new List<Vector3>();
        Vector3 controlPoint = (startPoint + endPoint) / 2f;
        controlPoint.y = TopBezierPoint;
        for (float ratio = 0; ratio <= 1; ratio += 1 / TrajectorySmoothness)
        {
            var tangentLineVertex1 = Vector3.Lerp(startPoint, controlPoint, ratio);
            var tangentLineVertex2 = Vector3.Lerp(controlPoint, endPoint, ratio);
            var bezierPoint = Vector3.Lerp(tangentLineVertex1, tangentLineVertex2, ratio);
            points.Add(bezierPoint);
        }
        return points;
    }

    /// <summary>
    /// A client that connects after the unit started meets it here, as its own copy would in Start;
    /// before Start nothing listens to the dummy event yet, so Start builds it then.
    /// </summary>
    public override void OnStartClient()
    {
        // Siege weapons get no placeholder, matching Start.
        if (Type != UnitTypes.SiegeWeapon)
            Events.OnDummyCreate();
    }

    private void DummyCreated()
    {
        if (!isClient)
            return;

        // Stays a ghost until MinionExit clears it on the server.
        NetworkIsGhost = true;

        var theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;

        Instantiate(Resources.Load("Themes/" + theme + "/Prefabs/Minions/Dummy"), transform);
        ChildCreated = true;
    }

    private void MinionReady()
    {
        _cMinion?.OnMinionExit();
    }

    private void MinionExit()
    {
        // On a host both the client and the server blocks run.
        if (isClient)
        {
            if (_cMinion != null)
            {
                _cMinion.OnMinionExit();
                _cMinion.SetHealthBar();

            }
        }
        if (isServer)
        {
            NetworkIsGhost = false;
        }

        if (isClient)
        {
            if (_cMinion != null)
            {
                _cMinion.Move();
            }
        }
    }

    /// <summary>
    /// Debug commands for the inspector's context menu.
    /// </summary>
    [ContextMenu("Kill")]
    public void Kill()
    {
        Die(false);
    }

    [ContextMenu("TestDamage")]
    public void TestDamage()
    {
        TakeDamage(GetComponent<Damageable>(), 10, false);
    }

    public CDefault CreateDefaultMinion()
    {
        string theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;

        GameObject mn = Instantiate(Resources.Load("Themes/" + theme + "/Prefabs/Minions/Default"),
            transform) as GameObject;

        // Centred on the unit, unlike the typed models, which are lowered below it.
        mn.transform.localPosition = Vector3.zero;

        return mn.GetComponent<CDefault>();
    }
    
    public void MinionCreated(UnitTypes type)
    {
        if (!isClient)
            return;

        // The unit is moved onto its team's layer before the model is built.
        gameObject.layer = JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.TeamLayers[Team]);

        string theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;

        GameObject minion = null;

        switch (type)
        {
            case UnitTypes.Infantry:
                minion = Singleton<ResourceHelper>.Instance.Infantry;
                break;
            case UnitTypes.Cavalry:
                minion = Singleton<ResourceHelper>.Instance.Cavalary;
                break;
            case UnitTypes.Archer:
                minion = Singleton<ResourceHelper>.Instance.Archer;
                break;
            case UnitTypes.SiegeWeapon:
                // Siege weapons have one prefab per level, so Level must be a valid index.
                minion = Singleton<ResourceHelper>.Instance.SiegeWeapons[Level];
                break;
            default:
                minion = Singleton<ResourceHelper>.Instance.Default;
                break;
        }

        // The placeholder from DummyCreated is replaced by the real model.
        var childDummy = GetComponentInChildren<CDummy>();

        if(childDummy != null)
            Destroy(childDummy.gameObject);

        var obj = Instantiate(minion, transform);
        // Non-siege models sit 0.33 below the unit's origin.
        obj.transform.localPosition = new Vector3(0, type == UnitTypes.SiegeWeapon ? 0 : -0.33f, 0);
    }

    public void SetData(XUnit data)
    {
        NetworkLevel = data.Level;
        NetworkRange = data.Range;
        NetworkType = data.Type;
        NetworkSpeed = data.MoveSpeed;
        NetworkDamage = data.Damage;
        NetworkHealth = data.Health;
        NetworkAttackSpeed = data.AttackSpeed;
        NetworkAttackAnimationSpeed = data.AttackAnimationTime;
        NetworkViewRadius = data.ViewRadius;
        NetworkDummyMoveSpeed = data.DummyMoveSpeed;
        NetworkAgentRadius = data.AgentRadius;
        offset = new Vector2(data.UI.OffsetX, data.UI.OffsetY);
        uiPos = data.UI.Position;
        // Type here already reflects data.Type, assigned above through NetworkType.
        Price = GameScenario.GetMinionDecleration(Type, Team).Price;
    }
}
