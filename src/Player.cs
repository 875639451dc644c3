using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The networked player avatar and base of GamePlayer. The server owns the synced state (team,
/// role, health, speeds, what is held); the client sends every action as a request that is checked
/// by PgPermissionHelper on both sides, and the server answers through Castle and Player RPCs that
/// fire the local events CastleManager and CharacterControl listen to.
/// </summary>
public class Player : NetworkBehaviour
{
    #region SyncVars

    [SyncVar] public string PlayerId;
    [SyncVar] public string SteamId;
    [SyncVar] public string NickName;
    [SyncVar] public int Team;
    [SyncVar] public PlayerType Type;
    [SyncVar] public float Health;
    [SyncVar] public float MaxHealth;
    [SyncVar] public float MoveSpeed;
    [SyncVar] public float RotationSpeed;
    /// <summary>
    /// Multiplier changed by decision gates; 1 means no change.
    /// </summary>
    [SyncVar] public float PowerUp = 1;
    [SyncVar] public float Coin;
    [SyncVar] public bool Ready;
    [SyncVar] public bool IsDead;
    [SyncVar] public bool IsCarrying;
    [SyncVar] public bool IsStunned;
    [SyncVar] public bool IsInteracting;
    [SyncVar(hook = nameof(HandleBoost))] public bool IsBoosting;
    [SyncVar(hook = nameof(HandleWarZone))] public bool InWarZone;
    [SyncVar(hook = nameof(HandleGameLoaded))] public bool GameIsLoaded;
    [SyncVar] public XItem HeldGood;

    #endregion

    #region Fields

    /// <summary>
    /// Server side: the castle object this player is moving, null when none.
    /// </summary>
    public CastleObject HeldObject;
    /// <summary>
    /// Client side: the item whose placement dummy this player carries.
    /// </summary>
    public Item HeldItem;
    /// <summary>
    /// Client side: a Move request is pending or an object is carried, so no second Move is sent.
    /// </summary>
    public bool LocalCarry;
    public float HealInterval;
    public float HealAmount;
    public bool IsTwitchConnected;
    public Castle Castle;

    public event Action<bool> OnWarzoneChanged;
    public event Action<bool> OnBoostActive;

    /// <summary>
    /// Seconds between re-sends of the scene objects while the client has not reported loaded.
    /// </summary>
    const float GameLoadCheckInterval = 5f;
    /// <summary>
    /// The unit queue of a team holds at most this many orders (UnitQueueHelper's limit).
    /// </summary>
    const int MaxQueuedUnits = 4;

    Coroutine _checkGameLoadRoutine;
    float _castleRadius = -1;

    #endregion

    #region Weaver setters

    public int NetworkTeam { get => Team; set => Team = value; }
    public PlayerType NetworkType { get => Type; set => Type = value; }
    public string NetworkNickName { get => NickName; set => NickName = value; }
    public float NetworkHealth { get => Health; set => Health = value; }
    public float NetworkMaxHealth { get => MaxHealth; set => MaxHealth = value; }
    public float NetworkMoveSpeed { get => MoveSpeed; set => MoveSpeed = value; }
    public float NetworkRotationSpeed { get => RotationSpeed; set => RotationSpeed = value; }
    public float NetworkPowerUp { get => PowerUp; set => PowerUp = value; }
    public float NetworkCoin { get => Coin; set => Coin = value; }
    public bool NetworkReady { get => Ready; set => Ready = value; }
    public bool NetworkIsDead { get => IsDead; set => IsDead = value; }
    public bool NetworkIsCarrying { get => IsCarrying; set => IsCarrying = value; }
    public bool NetworkIsBoosting { get => IsBoosting; set { var old = IsBoosting; IsBoosting = value; if (old != value) HandleBoost(old, value); } }
    bool NetworkInWarZone { get => InWarZone; set { var old = InWarZone; InWarZone = value; if (old != value) HandleWarZone(old, value); } }
    bool NetworkGameIsLoaded { get => GameIsLoaded; set { var old = GameIsLoaded; GameIsLoaded = value; if (old != value) HandleGameLoaded(old, value); } }

    #endregion

    #region Life cycle

    public virtual void Awake()
    {
        // Each player object gets its own id; the team lists, RPCs and labels match players by it.
        PlayerId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Nothing to prepare for the base player; GamePlayer sends its data from here.
    /// </summary>
    public virtual void Start()
    {
    }

    /// <summary>
    /// The server decides whether the player is in the war zone: outside the ring of its own
    /// castle's walls.
    /// </summary>
    void Update()
    {
        if (!isServer || Castle == null || IsDead)
        {
            return;
        }

        var outside = IsOutsideCastle();
        if (outside != InWarZone)
        {
            NetworkInWarZone = outside;
        }
    }

    bool IsOutsideCastle()
    {
        var center = Castle.transform.position;
        if (_castleRadius < 0)
        {
            var walls = Castle.GetComponentsInChildren<CastleWall>();
            if (walls.Length == 0)
            {
                return false;
            }

            _castleRadius = walls.Max(x => FlatDistance(x.transform.position, center));
        }

        return FlatDistance(transform.position, center) > _castleRadius;
    }

    static float FlatDistance(Vector3 a, Vector3 b)
    {
        return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
    }

    /// <summary>
    /// Repeated every HealInterval on the server (GamePlayer.SetData): restores HealAmount up to
    /// MaxHealth while alive.
    /// </summary>
    public void Heal()
    {
        if (IsDead || Health >= MaxHealth)
        {
            return;
        }

        NetworkHealth = Mathf.Min(Health + HealAmount, MaxHealth);
    }

    #endregion

    #region Hooks

    void HandleBoost(bool o, bool n)
    {
        OnBoostActive?.Invoke(n);
    }

    void HandleWarZone(bool o, bool n)
    {
        OnWarzoneChanged?.Invoke(n);
    }

    /// <summary>
    /// Once the server marks the local player's game loaded, the loading screen closes and the
    /// input that GameNetworkManager switched off at start is switched on; a tutorial starts.
    /// </summary>
    void HandleGameLoaded(bool o, bool n)
    {
        if (!n || !isLocalPlayer)
        {
            return;
        }

        var loadingPanel = FindObjectOfType<LoadingPanel>();
        if (loadingPanel != null)
        {
            loadingPanel.Hide();
        }

        if (Singleton<InputHelper>.Instance != null)
        {
            Singleton<InputHelper>.Instance.enabled = true;
        }

        // A tutorial game's steps start once it is loaded (TutorialHelper is gone from other games).
        Singleton<TutorialHelper>.Instance?.StartTutorial();
    }

    #endregion

    #region Requests (client)

    /// <summary>
    /// Asks the server for an action on a castle object (or on the castle walls for repairs). The
    /// request is checked here first; a refusal fires the Error event and onSent is not called.
    /// onSent runs before the request goes out, so the reply always finds the character Busy.
    /// </summary>
    public void SendRequest(RequestType type, CastleObject obj, XItem good, Action onSent)
    {
        var assetId = obj != null ? obj.AssetId : null;
        var goodId = good?.AssetId;

        // A surrender attempt is about the team, not an object, so the object rules do not apply.
        if (type != RequestType.SurrenderAttempt)
        {
            var response = Singleton<PgPermissionHelper>.Instance.Check(type, this, obj, goodId);
            if (!response.Success)
            {
                Report(response);
                return;
            }
        }

        onSent?.Invoke();
        CmdSendRequest(type, assetId, goodId);
    }

    /// <summary>
    /// Asks the server for an action on another player: Slap or PassItem.
    /// </summary>
    public void SendPlayerRequest(RequestType type, Player otherPlayer, XItem good, Action onSent)
    {
        if (otherPlayer == null)
        {
            return;
        }

        var response = Singleton<PgPermissionHelper>.Instance.Check(type, this, otherPlayer, good?.AssetId);
        if (!response.Success)
        {
            Report(response);
            return;
        }

        onSent?.Invoke();
        CmdSendPlayerRequest(type, otherPlayer.PlayerId, good?.AssetId);
    }

    /// <summary>
    /// Places the moved object where its placement dummy stands.
    /// </summary>
    public void RequestDrop(CastleObject obj, Transform target, Action onSent)
    {
        var response = Singleton<PgPermissionHelper>.Instance.Check(RequestType.Drop, this, obj, null);
        if (!response.Success)
        {
            Report(response);
            return;
        }

        onSent?.Invoke();
        CmdDrop(obj.AssetId, target.position, target.rotation);
    }

    /// <summary>
    /// Gives up moving an object; it stays where it was. Every client's Item calls this on its
    /// carrier, so only the carrier's own client sends it.
    /// </summary>
    public void CancelDrop(CastleObject obj, Action onCanceled)
    {
        if (!isLocalPlayer || obj == null)
        {
            return;
        }

        onCanceled?.Invoke();
        CmdCancelDrop(obj.AssetId);
    }

    /// <summary>
    /// Buys a new castle object of the type; in the tutorial only the type the step asks for.
    /// </summary>
    public void BuyRequest(XItemTypes type)
    {
        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial && Singleton<TutorialHelper>.Instance != null)
        {
            if (!Singleton<TutorialHelper>.Instance.CheckLimitationForBuy(type))
            {
                return;
            }
        }

        CmdBuy(type);
    }

    #endregion

    #region Commands

    [Command]
    void CmdSendRequest(RequestType type, string assetId, string goodId)
    {
        if (type == RequestType.SurrenderAttempt)
        {
            StartSurrenderVote();
            return;
        }

        var obj = COHelper.Get(assetId);
        var response = Singleton<PgPermissionHelper>.Instance.Check(type, this, obj, goodId);
        if (!response.Success)
        {
            ActivateError(connectionToClient, response);
            return;
        }

        var castle = TeamHelper.GetCastle(Team);

        switch (type)
        {
            case RequestType.Move:
                HeldObject = obj;
                obj.NetworkMoving = true;
                NetworkIsCarrying = true;
                Singleton<AuthorityHelper>.Instance.GiveItemAuthority(this, obj);
                castle.ActivateMove(obj.AssetId, PlayerId, Team);
                break;
            case RequestType.Pick:
                Pick(castle, obj, goodId);
                break;
            case RequestType.Put:
                Put(castle, obj, goodId);
                break;
            case RequestType.Interact:
                StartInteract(castle, obj);
                break;
            case RequestType.EndInteract:
                EndInteract(obj);
                break;
            case RequestType.Upgrade:
                obj.Upgrade(PlayerId);
                ActivatePlayerAction(LocalActionTypes.CastleObjectUpgradeStart, obj.AssetId, Team, InteractionType.None);
                break;
            case RequestType.CancelUpgrade:
                obj.CancelUpgrade();
                ActivatePlayerAction(LocalActionTypes.CancelCastleObjectUpgrade, obj.AssetId, Team, InteractionType.None);
                break;
            case RequestType.Sell:
                obj.Sell(PlayerId);
                ActivatePlayerAction(LocalActionTypes.SellStarted, obj.AssetId, Team, InteractionType.None);
                break;
            case RequestType.CancelSell:
                obj.CancelSell();
                ActivatePlayerAction(LocalActionTypes.SellCanceled, obj.AssetId, Team, InteractionType.None);
                break;
            case RequestType.Repair:
                StartRepair(castle);
                break;
            case RequestType.EndRepair:
                EndRepair(castle);
                break;
            case RequestType.Climb:
                ActivatePlayerAction(LocalActionTypes.StartClimb, obj.AssetId, Team, InteractionType.Climb);
                break;
            case RequestType.EndClimb:
                // The climb ends like any other interaction on the clients.
                ActivatePlayerAction(LocalActionTypes.EndInteract, obj != null ? obj.AssetId : null, Team, InteractionType.None);
                break;
            case RequestType.WearMinion:
                WearMinion(castle, goodId);
                break;
            case RequestType.Dance:
                ActivateDance();
                break;
            default:
                ActivateError(connectionToClient, GameResponse.Error("Unknown request " + type, type));
                break;
        }
    }

    [Command]
    void CmdSendPlayerRequest(RequestType type, string otherPlayerId, string goodId)
    {
        var other = FindObjectsOfType<Player>().FirstOrDefault(x => x != null && x.PlayerId == otherPlayerId);
        if (other == null)
        {
            ActivateError(connectionToClient, GameResponse.Error("Player not found", type));
            return;
        }

        var response = Singleton<PgPermissionHelper>.Instance.Check(type, this, other, goodId);
        if (!response.Success)
        {
            ActivateError(connectionToClient, response);
            return;
        }

        if (type == RequestType.Slap)
        {
            other.Stun();
            ActivateSlap(other.PlayerId);
        }
        else if (type == RequestType.PassItem)
        {
            var good = HeldGood;
            other.HeldGood = good;
            other.NetworkIsCarrying = true;
            HeldGood = null;
            NetworkIsCarrying = false;
            ActivateItemPassed(other.PlayerId, good);
        }
    }

    [Command]
    void CmdDrop(string assetId, Vector3 position, Quaternion rotation)
    {
        var obj = COHelper.Get(assetId);
        var response = Singleton<PgPermissionHelper>.Instance.Check(RequestType.Drop, this, obj, null);
        if (!response.Success)
        {
            ActivateError(connectionToClient, response);
            return;
        }

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        ReleaseHeldObject(obj);
        TeamHelper.GetCastle(Team).ActivateDrop(obj.AssetId, PlayerId, Team, false);
    }

    [Command]
    void CmdCancelDrop(string assetId)
    {
        var obj = COHelper.Get(assetId);
        if (obj == null || HeldObject != obj)
        {
            ActivateError(connectionToClient, GameResponse.Error("You are not moving this object", RequestType.CancelDrop));
            return;
        }

        ReleaseHeldObject(obj);
        TeamHelper.GetCastle(Team).ActivateDrop(obj.AssetId, PlayerId, Team, true);
    }

    /// <summary>
    /// Price and quota are checked before the object is made; the buyer then carries the new object
    /// to its place like a moved one.
    /// </summary>
    [Command]
    void CmdBuy(XItemTypes type)
    {
        var castle = TeamHelper.GetCastle(Team);
        if (!castle.CoolDownIsEnded)
        {
            ActivateError(connectionToClient, GameResponse.Error("Game not started", RequestType.Buy));
            return;
        }

        if (IsCarrying || HeldObject != null)
        {
            ActivateError(connectionToClient, GameResponse.Error("Your hands are full", RequestType.Buy));
            return;
        }

        var declaration = GameScenario.GetObjectDecleration(type, Team);
        if (declaration == null || !declaration.IsPurchasable)
        {
            ActivateError(connectionToClient, GameResponse.Error("You can not buy " + type, RequestType.Buy));
            return;
        }

        if (Singleton<PgPermissionHelper>.Instance.CheckObjectQuota(Team, type))
        {
            ActivateError(connectionToClient, GameResponse.Error("You can not buy more " + type, RequestType.Buy));
            return;
        }

        if (!Singleton<EconomyHelper>.Instance.Buy(Team, type))
        {
            ActivateError(connectionToClient, GameResponse.Error("insufficient funds", RequestType.Buy));
            return;
        }

        castle.AchObjectBought = true;
        Singleton<ItemHelper>.Instance.CreateNewCastleObject(this, type, co =>
        {
            HeldObject = co;
            co.NetworkMoving = true;
            NetworkIsCarrying = true;
            Singleton<AuthorityHelper>.Instance.GiveItemAuthority(this, co);
            ActivateCastleObjectBought(co.AssetId);
        });
    }

    /// <summary>
    /// The Commander orders a unit; its price is paid now, and a full queue costs nothing.
    /// </summary>
    [Command]
    public void RequestAssignMinion(UnitTypes type)
    {
        if (!CheckCommanderOrder(RequestType.AssignMinion))
        {
            return;
        }

        if (Singleton<UnitQueueHelper>.Instance.GetTeamQueue(Team).Count >= MaxQueuedUnits)
        {
            ActivateError(connectionToClient, GameResponse.Error("The queue is full", RequestType.AssignMinion));
            return;
        }

        var price = GameScenario.GetMinionDecleration(type, Team).Price;
        if (!Singleton<EconomyHelper>.Instance.Spend(Team, price))
        {
            ActivateError(connectionToClient, GameResponse.Error("insufficient funds", RequestType.AssignMinion));
            return;
        }

        Singleton<UnitQueueHelper>.Instance.AddToQueue(type, Team);
    }

    /// <summary>
    /// The Commander orders a siege weapon from the team's tent, paying its price now.
    /// </summary>
    [Command]
    public void RequestSiegeWeapon()
    {
        if (!CheckCommanderOrder(RequestType.AssignMinion))
        {
            return;
        }

        if (TeamHelper.GetCastleObject(XItemTypes.Tent, Team) == null)
        {
            ActivateError(connectionToClient, GameResponse.Error("You need a tent", RequestType.AssignMinion));
            return;
        }

        var price = GameScenario.GetMinionDecleration(UnitTypes.SiegeWeapon, Team).Price;
        if (!Singleton<EconomyHelper>.Instance.Spend(Team, price))
        {
            ActivateError(connectionToClient, GameResponse.Error("insufficient funds", RequestType.AssignMinion));
            return;
        }

        Singleton<UnitQueueHelper>.Instance.AddSiegeWeaponQueue(Team);
    }

    [Command]
    public void RequestFireBallista(Vector3 target)
    {
        if (Type != PlayerType.Commander)
        {
            return;
        }

        var activator = FindObjectsOfType<BallistaActivator>().FirstOrDefault(x => x != null && x.Team == Team);
        if (activator == null)
        {
            return;
        }

        activator.Fire(target);
        ActivateFireBallista();
    }

    [Command]
    public void RequestFireBallistaAnimation()
    {
        ActivateFireBallistaAnimation();
    }

    /// <summary>
    /// 1 votes to surrender, 0 to defend.
    /// </summary>
    [Command]
    public void SendVote(int choice)
    {
        Singleton<SurrenderHelper>.Instance.Vote(this, choice, ActivateVote, e => ActivateError(connectionToClient, e));
    }

    /// <summary>
    /// The team's choice on the decision-gate panel: option 0 or 1 of the pair on show.
    /// </summary>
    [Command]
    public void ChooseDesicionGate(int option)
    {
        Singleton<DesicionGatesHelper>.Instance.ChooseDesicionGate(Team, option, null, e => ActivateError(connectionToClient, e));
    }

    /// <summary>
    /// A client that has built its player asks for everything already in the match.
    /// </summary>
    [Command]
    public void RequestGameLastState()
    {
        Singleton<GameServerManager>.Instance.SendSceneToPlayer(this);
    }

    [Command]
    public void SetGameAsLoaded()
    {
        NetworkGameIsLoaded = true;
        StopCheckGameLoad();
    }

    /// <summary>
    /// Ends this player's interaction with the object, e.g. when the tutorial locks the player.
    /// </summary>
    [Command]
    public void ForceEndInteract(string assetId, int team)
    {
        IsInteracting = false;
        var obj = COHelper.Get(assetId);
        if (obj == null)
        {
            return;
        }

        if (obj.Interactor == this && !obj.IsNonfunctional)
        {
            // StopInteract sends ActivateEndInteract through the interactor.
            obj.StopInteract();
            return;
        }

        ActivateEndInteract(assetId, team);
    }

    #endregion

    #region Server actions

    void Pick(Castle castle, CastleObject obj, string goodId)
    {
        var good = obj.GetGood(goodId);
        if (good == null)
        {
            ActivateError(connectionToClient, GameResponse.Error("There is no good to pick", RequestType.Pick));
            return;
        }

        obj.GiveGood(goodId);
        // An infinite source keeps its good, so the player takes a copy with its own id.
        var held = obj.IsInfinite ? good.Clone() : good;
        HeldGood = held;
        NetworkIsCarrying = true;
        castle.ActivatePick(obj.AssetId, held, PlayerId, Team);
    }

    void Put(Castle castle, CastleObject obj, string goodId)
    {
        var good = Singleton<PGHelper>.Instance.Get(goodId);

        // A good that combines with the one inside is merged into it; any other good is stored
        // (and processed when the object has a process). TakeGood finds the good in this player's
        // hands, so the hands are emptied only afterwards.
        if (!obj.CheckCombine(good, true))
        {
            obj.TakeGood(good.AssetId, PlayerId);
        }

        HeldGood = null;
        NetworkIsCarrying = false;
        castle.ActivatePut(obj.AssetId, good, PlayerId, Team);
    }

    void StartInteract(Castle castle, CastleObject obj)
    {
        IsInteracting = true;

        // Nobody else may use the ballista while this player aims it.
        if (obj.Type == XItemTypes.Ballista)
        {
            obj.NetworkIsWorking = true;
            obj.NetworkIsBusy = true;
        }

        obj.StartInteract(this);

        // Pulling the lever drops the unit on the wear slot through the trapdoor.
        if (obj.Type == XItemTypes.DisposeLever)
        {
            Singleton<UnitManager>.Instance.Fall(Team, () => castle.MinionFall(Team));
        }

        ActivatePlayerAction(LocalActionTypes.StartInteract, obj.AssetId, Team, InteractionType.Interact);
    }

    void EndInteract(CastleObject obj)
    {
        IsInteracting = false;
        if (obj == null)
        {
            return;
        }

        if (obj.Type == XItemTypes.Ballista)
        {
            obj.NetworkIsWorking = false;
            obj.NetworkIsBusy = false;
        }

        if (obj.Interactor == this && !obj.IsNonfunctional)
        {
            // StopInteract sends ActivateEndInteract through the interactor.
            obj.StopInteract();
            return;
        }

        ActivateEndInteract(obj.AssetId, obj.Team);
    }

    void StartRepair(Castle castle)
    {
        var response = Singleton<PgPermissionHelper>.Instance.CheckRepairPermission(RequestType.Repair, this, castle, HeldGood);
        if (!response.Success)
        {
            response.RequestType = RequestType.Repair;
            ActivateError(connectionToClient, response);
            return;
        }

        IsInteracting = true;
        castle.Repair(this);
        ActivatePlayerAction(LocalActionTypes.StartRepair, null, Team, InteractionType.Repair);
    }

    void EndRepair(Castle castle)
    {
        var response = Singleton<PgPermissionHelper>.Instance.CheckEndRepair(this, castle, HeldGood);
        if (!response.Success)
        {
            response.RequestType = RequestType.EndRepair;
            ActivateError(connectionToClient, response);
            return;
        }

        IsInteracting = false;
        if (castle.RepairingBy == this)
        {
            castle.StopRepair();
        }

        ActivatePlayerAction(LocalActionTypes.EndRepair, null, Team, InteractionType.None);
    }

    /// <summary>
    /// The held good goes onto the unit waiting on the team's wear slot. A good the unit does not
    /// need, already wears, or that is not finished (Ready) is a wrong wear: the unit turns into
    /// crying trash that has to be dropped through the trapdoor.
    /// </summary>
    void WearMinion(Castle castle, string goodId)
    {
        var good = Singleton<PGHelper>.Instance.Get(goodId);
        var wear = castle.Waypoints.FirstOrDefault(x => x.Type == WaypointType.Wear && x.Team == Team);
        var unit = wear != null && wear.Unit != null ? wear.Unit.GetComponent<Unit>() : null;
        if (unit == null || unit.Type == UnitTypes.Dummy || unit.Type == UnitTypes.Trash || unit.Type == UnitTypes.Unsetted)
        {
            ActivateError(connectionToClient, GameResponse.Error("There is no minion to wear", RequestType.WearMinion));
            return;
        }

        var worn = false;
        if (good.CurrentState == ProductionGoodState.Ready)
        {
            unit.Helper.Wear(good.Type, good.Level, () => worn = true);
        }

        if (worn)
        {
            castle.EquipMinion(Team, good);
            castle.ActivateMinionWear(PlayerId, Team);
        }
        else
        {
            unit.OldType = unit.Type;
            unit.NetworkType = UnitTypes.Trash;
            castle.AchWrongWear = true;
            // Sent while the good is still in this player's hands, where the clients look it up.
            unit.WrongWear(PlayerId, unit.UnitID, good.AssetId, Team);
        }

        HeldGood = null;
        NetworkIsCarrying = false;
    }

    void StartSurrenderVote()
    {
        var helper = Singleton<SurrenderHelper>.Instance;
        if (!helper.CoolDownEnded)
        {
            ActivateError(connectionToClient, GameResponse.Error("You can not surrender yet", RequestType.SurrenderAttempt));
            return;
        }

        if (!helper.CanSurrender(Team))
        {
            ActivateError(connectionToClient, GameResponse.Error("Surrender is on cooldown", RequestType.SurrenderAttempt));
            return;
        }

        if (helper.Votes[Team].IsStarted)
        {
            ActivateError(connectionToClient, GameResponse.Error("A surrender vote is already running", RequestType.SurrenderAttempt));
            return;
        }

        ActivateVote(helper.StartVote(PlayerId, Team));
    }

    /// <summary>
    /// Unit orders need the Commander and a started game.
    /// </summary>
    bool CheckCommanderOrder(RequestType type)
    {
        if (Type != PlayerType.Commander)
        {
            ActivateError(connectionToClient, GameResponse.Error("Only the commander can order units", type));
            return false;
        }

        var castle = TeamHelper.GetCastle(Team);
        if (castle == null || !castle.CoolDownIsEnded)
        {
            ActivateError(connectionToClient, GameResponse.Error("Game not started", type));
            return false;
        }

        return true;
    }

    void ReleaseHeldObject(CastleObject obj)
    {
        obj.NetworkMoving = false;
        HeldObject = null;
        NetworkIsCarrying = false;
        Singleton<AuthorityHelper>.Instance.RemoveItemAuthority(obj);
    }

    void Stun()
    {
        IsStunned = true;
        CancelInvoke(nameof(EndStun));
        Invoke(nameof(EndStun), Singleton<SettingsHelper>.Instance.StunTime);
    }

    void EndStun()
    {
        IsStunned = false;
        ActivateStunEnded();
    }

    /// <summary>
    /// Started after the scene was sent to this player: while the client has not reported loaded,
    /// the given castle objects are sent to it again every few seconds.
    /// </summary>
    public void CheckGameLoaded(List<CastleObject> objects)
    {
        StopCheckGameLoad();
        _checkGameLoadRoutine = StartCoroutine(CheckGameLoadedRoutine(objects));
    }

    IEnumerator CheckGameLoadedRoutine(List<CastleObject> objects)
    {
        while (!GameIsLoaded)
        {
            yield return new WaitForSeconds(GameLoadCheckInterval);
            if (GameIsLoaded)
            {
                break;
            }

            var conn = connectionToClient;
            foreach (var co in objects.Where(x => x != null))
            {
                co.CreateChildForPlayer(conn);
            }
        }

        _checkGameLoadRoutine = null;
    }

    public void StopCheckGameLoad()
    {
        if (_checkGameLoadRoutine != null)
        {
            StopCoroutine(_checkGameLoadRoutine);
            _checkGameLoadRoutine = null;
        }
    }

    #endregion

    #region Client RPCs

    /// <summary>
    /// Every client builds this player's character for the message.
    /// </summary>
    [ClientRpc]
    public void CreatePlayerChild(PlayerMessage message)
    {
        EventManager.FireLocal<PlayerMessage>(LocalActionTypes.CreatePlayer, message);
    }

    /// <summary>
    /// The owner also gets its team's runes, so prices and stats are worked out as on the server.
    /// </summary>
    [TargetRpc]
    public void CreatePlayerChildForOwner(PlayerMessage message, string runes)
    {
        var teamRunes = JsonConvert.DeserializeObject<List<SelectedRunes>>(runes) ?? new List<SelectedRunes>();
        var runeHelper = Singleton<RuneHelper>.Instance;
        if (runeHelper != null)
        {
            runeHelper.ChoosenRunes.RemoveAll(x => x.Team == Team);
            runeHelper.ChoosenRunes.AddRange(teamRunes);
        }

        EventManager.FireLocal<PlayerMessage>(LocalActionTypes.CreatePlayer, message);
    }

    /// <summary>
    /// The roster of both teams, shown as cards on the loading screen.
    /// </summary>
    [TargetRpc]
    public void SetGameData(NetworkConnectionToClient conn, List<CastlePlayer> players)
    {
        var loadingPanel = FindObjectOfType<LoadingPanel>();
        if (loadingPanel == null)
        {
            return;
        }

        foreach (var p in players)
        {
            loadingPanel.CreatePlayer(Team, p.Team, p.Type, p.NickName, p.WinCount, p.Rune1, p.Rune2);
        }
    }

    [TargetRpc]
    public void ActivateError(NetworkConnectionToClient conn, GameResponse response)
    {
        Report(response);
    }

    [TargetRpc]
    public void ActivateAchievement(NetworkConnectionToClient conn, Achievements achievement)
    {
        EventManager.FireLocal<Achievements>(LocalActionTypes.Achievement, achievement);
    }

    /// <summary>
    /// The streamer's channel is connected; from now on chat names the team's units.
    /// </summary>
    [TargetRpc]
    public void ActivateTwitch(GameResponse response)
    {
        IsTwitchConnected = true;
        EventManager.FireLocal<GameResponse>(LocalActionTypes.Success, response);
    }

    [ClientRpc]
    public void ActivateEndInteract(string assetId, int team)
    {
        // In host mode the server runs this body too, so its flag is cleared as well.
        if (isServer)
        {
            IsInteracting = false;
        }

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.EndInteract, PlayerAction.Create(assetId, null, PlayerId, team));
    }

    [ClientRpc]
    public void ActivateSellCompleted(string assetId, int team)
    {
        ActivatePlayerActionLocal(LocalActionTypes.SellCompleted, assetId, team, InteractionType.None);
    }

    [ClientRpc]
    public void ActivateUpgradeCastleObjectCompleted(string assetId, int team)
    {
        ActivatePlayerActionLocal(LocalActionTypes.CastleObjectUpgradeCompleted, assetId, team, InteractionType.Upgrade);
    }

    /// <summary>
    /// The server runs this on the player's own object when it dies: units aiming at it look for a
    /// new target, and the clients play its death.
    /// </summary>
    [ClientRpc]
    public void Die(string playerId)
    {
        EventManager.FireLocal<string>(LocalActionTypes.CharacterDied, playerId);

        if (playerId == PlayerId)
        {
            var animator = GetComponentInChildren<CharacterAnimator>();
            if (animator != null)
            {
                animator.SetDeath();
            }
        }
    }

    [ClientRpc]
    void ActivatePlayerAction(LocalActionTypes type, string assetId, int team, InteractionType tutorialStep)
    {
        ActivatePlayerActionLocal(type, assetId, team, tutorialStep);
    }

    [ClientRpc]
    void ActivateCastleObjectBought(string assetId)
    {
        ActivatePlayerActionLocal(LocalActionTypes.CastleObjectBought, assetId, Team, InteractionType.Buy);
    }

    [ClientRpc]
    void ActivateSlap(string otherPlayerId)
    {
        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.Slap, new PlayerAction(null, null, PlayerId, Team, otherPlayerId));
    }

    [ClientRpc]
    void ActivateStunEnded()
    {
        EventManager.FireLocal<string>(LocalActionTypes.StunEnded, PlayerId);
    }

    [ClientRpc]
    void ActivateItemPassed(string otherPlayerId, XItem good)
    {
        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.ItemPassed, new PlayerAction(null, good, PlayerId, Team, otherPlayerId));
    }

    [ClientRpc]
    void ActivateDance()
    {
        EventManager.FireLocal<string>(LocalActionTypes.Dance, PlayerId);
    }

    [ClientRpc]
    void ActivateVote(SurrenderData data)
    {
        EventManager.FireLocal<SurrenderData>(LocalActionTypes.VoteStarted, data);
    }

    [ClientRpc]
    void ActivateFireBallista()
    {
        var ballista = COHelper.Get(Team, XItemTypes.Ballista);
        ActivatePlayerActionLocal(LocalActionTypes.FireBallista, ballista != null ? ballista.AssetId : null, Team, InteractionType.FireBallista);
    }

    /// <summary>
    /// The firing client already played its attack; the others play it on their copy.
    /// </summary>
    [ClientRpc]
    void ActivateFireBallistaAnimation()
    {
        if (isLocalPlayer)
        {
            return;
        }

        var animator = GetComponentInChildren<CharacterAnimator>();
        if (animator != null)
        {
            animator.TriggerAttack();
        }
    }

    #endregion

    #region Client helpers

    /// <summary>
    /// Fires the player action for CastleManager and, in the tutorial, the step it may complete.
    /// </summary>
    void ActivatePlayerActionLocal(LocalActionTypes type, string assetId, int team, InteractionType tutorialStep)
    {
        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(type, PlayerAction.Create(assetId, null, PlayerId, team));

        if (tutorialStep != InteractionType.None && Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            EventManager.FireLocal<TutorialAction>(tutorialStep, TutorialAction.Create(tutorialStep, assetId));
            // A one-shot step is any interaction started on the step's object.
            if (tutorialStep == InteractionType.Interact)
            {
                EventManager.FireLocal<TutorialAction>(InteractionType.OneShotInteract, TutorialAction.Create(InteractionType.OneShotInteract, assetId));
            }
        }
    }

    /// <summary>
    /// A log reply is only written out; a refusal is also fired as the Error event, which clears
    /// the character's Busy and LocalCarry flags.
    /// </summary>
    void Report(GameResponse response)
    {
        if (response.IsLog)
        {
            Debug.Log(response.Message);
            return;
        }

        Debug.LogWarning(response.Message);
        EventManager.FireLocal<GameResponse>(LocalActionTypes.Error, response);
    }

    #endregion
}
