/*
 * Keeps one team's networked castle: its health, coin, cooldown and broken walls, and the client
 * UI and local events that mirror them. On the server, SetCastle fixes the team and health and
 * routes each wall's damage into TakeDamage. TakeDamage and the repair timer change Health, then
 * SetCastleState turns health into a wall phase. A new lower phase makes ChooseWalls pick a wall
 * and send it by SetState to that team's players, whose Detonator explodes it. The many RPCs
 * forward queue, gate, surrender and player actions to the UI and the local EventManager, mostly
 * only for the local player's team.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;
using JallaRia;
using Newtonsoft.Json;

/// <summary>
/// Castle
/// </summary>
public class Castle : NetworkBehaviour
{
    #region Variables

    /// <summary>
    /// Synced coin total; on clients the HandleCoin hook pushes each new value to the coin UI of
    /// that team's players.
    /// </summary>
    [SyncVar(hook = nameof(HandleCoin))]
    public int Coin;
    /// <summary>
    /// Assigns the field and, when the value changed and this instance is a client, calls
    /// HandleCoin by hand with the old and new values, so a host sees the UI update too.
    /// </summary>
    public int NetworkCoin { get => Coin; set { var old = Coin; Coin = value; if (old != value && isClient) HandleCoin(old, value); } }

    [SyncVar]
    public float MaxHealth;
    public float NetworkMaxHealth { get => MaxHealth; set => MaxHealth = value; }

    [SyncVar]
    public int Team;
    public int NetworkTeam { get => Team; set => Team = value; }

    [SyncVar(hook = nameof(HandleHealth))]
    public float Health;
    /// <summary>
    /// Same pattern as NetworkCoin: writes Health and calls HandleHealth directly when the value
    /// changed and this is a client. TakeDamage and RepairRoutine write health only through this
    /// property.
    /// </summary>
    public float NetworkHealth { get => Health; set { var old = Health; Health = value; if (old != value && isClient) HandleHealth(old, value); } }

    [SyncVar(hook = nameof(HandleCoolDown))]
    public int CoolDownTime;
    public int NetworkCoolDownTime { get => CoolDownTime; set { var old = CoolDownTime; CoolDownTime = value; if (old != value && isClient) HandleCoolDown(old, value); } }

    [SyncVar]
    public bool CoolDownIsEnded;
    public bool NetworkCoolDownIsEnded { get => CoolDownIsEnded; set => CoolDownIsEnded = value; }

    [SyncVar]
    public bool IsCpu;

    [SyncVar]
    public bool IsTwitchConnected;
    public bool NetworkIsTwitchConnected { get => IsTwitchConnected; set => IsTwitchConnected = value; }

    public Transform BallistaDefaultTarget;

    /// <summary>
    /// Synced list of opponent players; Update watches only its Count to decide when the opponents
    /// UI needs rebuilding.
    /// </summary>
    public readonly SyncList<CastlePlayer> Opponents = new SyncList<CastlePlayer>();

    public List<CastleObject> CastleObjects = new List<CastleObject>();

    /// <summary>
    /// Current wall phase from SetCastleState: 16 minus a fifth of the health percent, so 0 at 80%
    /// health, 16 at zero and negative above 80%.
    /// </summary>
    public int CastleState = 0;

    /// <summary>
    /// Phase from the previous SetCastleState call; starting at -1 means the first call whose phase
    /// differs from -1 counts as a phase change.
    /// </summary>
    private int _previousState = -1;

    /// <summary>
    /// Indices into _walls of walls currently broken; ChooseWalls skips them when picking, and
    /// healing drops the most recently added ones from the end.
    /// </summary>
    public List<int> BrokenWalls = new List<int>();

    public GridFloor GridFloor;

    public List<XWaypoint> Waypoints;

    public List<Transform> PlayerSpawnPoints;

    public Transform WallsContainer;

    /// <summary>
    /// Walls found under WallsContainer by SetCastle; its Count bounds the indices ChooseWalls can
    /// pick.
    /// </summary>
    [SerializeField] private List<CastleWall> _walls;

    /// <summary>
    /// Filled from the same GetComponentsInChildren query as _walls, but as a separate list.
    /// </summary>
    [SerializeField] private List<CastleWall> _wallsTemp;

    /// <summary>
    /// Health at the end of the last SetCastleState call; compared with the new Health to tell
    /// damage from healing.
    /// </summary>
    private float _previousHealth;

    public List<GameObject> OfflineSlots;

    public CastleAudioHelper CastleAudioHelper;

    public bool IsDead;

    public bool AchDamageTaken = false;
    public bool AchObjectBought = false;
    public bool AchWrongWear = false;

    public bool IsMyCastle;

    [SyncVar]
    public bool GatesAreActive;
    public bool NetworkGatesAreActive { get => GatesAreActive; set => GatesAreActive = value; }

    public Player RepairingBy;

    public List<ThemeContainer> Castles;

    public bool CastleCreated = false;

    public GameObject FakeExplode;

    /// <summary>
    /// Opponent count when the opponents UI was last refreshed; starts at 0, so an empty Opponents
    /// list triggers no refresh.
    /// </summary>
    private int _oldOpponentCount = 0;

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        // Every CastleWall below this object, at any depth, gets a back reference to this castle,
        // before SetCastle runs on the server.
        var walls = GetComponentsInChildren<CastleWall>();
        foreach (var wall in walls)
        {
            wall.SetCastle(this);
        }

        foreach (var slot in OfflineSlots)
        {
            slot.SetActive(false);
        }

        // Clients show the starting health and enable the model matching the local player's theme;
        // otherwise the first two Castles entries are forced to shown and hidden, so at least two
        // entries are required.
        if (isClient)
        {
            Singleton<UIManager>.Instance.SetCastleHealth(this.Team, Convert.ToInt32(this.MaxHealth), Convert.ToInt32(this.Health));

            var theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;
            ChooseTheme(theme);
        }
        else
        {
            Castles[0].gameObject.SetActive(true);
            Castles[1].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every theme model, then enables the first one whose ThemeName equals theme.
    /// </summary>
    private void ChooseTheme(string theme)
    {
        foreach (var castle in Castles)
        {
            castle.gameObject.SetActive(false);
        }

        var selected = Castles.FirstOrDefault(x => x.ThemeName == theme);

        selected.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame on every instance; it does nothing until the local player and its
        // server object exist.
        if(Singleton<CPlayerHelper>.Instance.Player != null && Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject != null)
        {
            // Only the castle of the local player's team refreshes the opponents panel, and only
            // when the count differs from the last refresh, so an Opponents change that keeps the
            // same count is not shown here.
            if (Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == Team && _oldOpponentCount != this.Opponents.Count)
            {
                _oldOpponentCount = this.Opponents.Count;
                Singleton<UIManager>.Instance.UpdateOpponents(this.Opponents.ToList(), Team);
            }
        }
    }

    /// <summary>
    /// Resets production goods on every CastleObject in the scene whose Team matches the argument,
    /// whichever castle this method is called on.
    /// </summary>
    public void SetPg(int team)
    {
        var objects = FindObjectsOfType<CastleObject>();
        foreach (var o in objects.Where(x => x.Team == team))
        {
            o.SetDefaultProductionGoods();
        }
    }

    /// <summary>
    /// SyncVar hook: the old value is ignored and only the new cooldown reaches the intro cooldown
    /// UI.
    /// </summary>
    void HandleCoolDown(int o, int n)
    {
        StartCoroutine(HandleCoolDownRoutine(n));
    }

    IEnumerator HandleCoolDownRoutine(int time)
    {

        Singleton<UIManager>.Instance.SetIntroCooldown(time);

        yield return null;
    }

    /// <summary>
    /// Runs on every client: names and tags this object by team, and only on the client whose
    /// player is on this team marks the castle as its own and builds the grid floor. Every client
    /// sets the door layer.
    /// </summary>
    [ClientRpc]
    public void SetDefaults()
    {
        //set team based slots
        gameObject.name = "Castle" + Team;
        gameObject.tag = "Team" + Team;

        // PlayerServerObject may still be null on a client whose player has not spawned, so then
        // only the name, tag and door are set.
        var player = Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject;
        if (player != null && player.Team == this.Team)
        {
            IsMyCastle = true;
            SetFloor();
        }

        SetDoor();
        CastleCreated = true;
    }

    /// <summary>
    /// Creates a child object named floor at the castle's origin, scaled to GridDimensions on X and
    /// Z with zero height, and adds a GridFloor to it.
    /// </summary>
    [Client]
    private void SetFloor()
    {
        // Once GridFloor is assigned, later calls from SetDefaults or SetDefaultsForPlayer build
        // no second floor.
        if (GridFloor != null) return;
        var floorGO = new GameObject("floor");
        floorGO.transform.SetParent(transform);
        floorGO.transform.localPosition = Vector3.zero;
        floorGO.transform.localScale = new Vector3(Singleton<SettingsHelper>.Instance.GridDimensions, 0, Singleton<SettingsHelper>.Instance.GridDimensions);

        this.GridFloor = floorGO.AddComponent<GridFloor>();
    }

    /// <summary>
    /// Hides the cooldown text once the game has loaded on this client; before that the call is
    /// dropped.
    /// </summary>
    [ClientRpc]
    public void ActivateCoolDownFinished()
    {
        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        Singleton<UIManager>.Instance.coolDownText.gameObject.SetActive(false);
    }

    [ClientRpc]
    public void ActivateSurrenderCooldown()
    {
        var ui = Singleton<UIManager>.Instance;

        if(ui == null)
        {
            return;
        }

        ui.EnableButton(ui.SurrenderButton, false);
    }

    [ClientRpc]
    public void EndSurrenderCooldown()
    {
        var ui = Singleton<UIManager>.Instance;

        if (ui == null)
        {
            return;
        }

        ui.EnableButton(ui.SurrenderButton, true);
    }

    [ClientRpc]
    public void ShowCooldown(float timeLeft)
    {
        var ui = Singleton<UIManager>.Instance;

        if (ui == null)
        {
            return;
        }

        ui.SetCooldown(timeLeft);
    }

    [ClientRpc]
    public void ShowSurrenderTimeLeft(float timeLeft, float fullDuration)
    {
        var ui = Singleton<UIManager>.Instance;

        if (ui == null)
        {
            return;
        }

        ui.SetSurrenderTimeLeft(timeLeft, fullDuration);
    }

    /// <summary>
    /// Targeted form of SetDefaults for one connection; it builds the floor for a same-team player
    /// but sets neither IsMyCastle nor CastleCreated.
    /// </summary>
    [TargetRpc]
    public void SetDefaultsForPlayer(NetworkConnectionToClient cnn)
    {
        //set team based slots
        gameObject.name = "Castle" + Team;
        gameObject.tag = "Team" + Team;

        var player = Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject;
        if (player != null && player.Team == this.Team)
        {
            SetFloor();
        }

        SetDoor();
    }

    /// <summary>
    /// Sent only to the team's players by ChooseWalls; walls holds just the newly broken indices,
    /// so each call adds explosions and does not replay earlier ones.
    /// </summary>
    [TargetRpc]
    public void SetState(NetworkConnectionToClient cnn, List<int> walls)
    {
        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        Singleton<UIManager>.Instance.SetCastleHealth(this.Team, Convert.ToInt32(this.MaxHealth), Convert.ToInt32(this.Health));
        // The Detonator on this object explodes the listed wall indices; clients that have not
        // finished loading skip the call and miss these walls.
        gameObject.GetComponent<Detonator>().ExplodeWalls(walls);
    }

    /// <summary>
    /// Sent from SetCastleState whenever healing lowers the phase, to remove the wall effects
    /// through the Detonator.
    /// </summary>
    [ClientRpc]
    public void RepairCastle()
    {
        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        gameObject.GetComponent<Detonator>().Repair();
    }

    /// <summary>
    /// The disconnect is handled by PlayerDisconnectRoutine, whose first part runs at once when the
    /// coroutine starts.
    /// </summary>
    [ClientRpc]
    public void ActivateDisconnect(string playerId, PlayerType type)
    {
        StartCoroutine(PlayerDisconnectRoutine(playerId, type));
    }

    /// <summary>
    /// SyncVar hook; the UI update runs in a coroutine that finishes in its first step.
    /// </summary>
    void HandleCoin(int o, int n)
    {
        StartCoroutine(HandleCoinRoutine(n));
    }

    void HandleHealth(float o, float n)
    {
        StartCoroutine(HandleHealthRoutine(n));
    }

    /// <summary>
    /// Only the client whose player is on this castle's team shows the coin value; the opposing
    /// castle's coin stays hidden.
    /// </summary>
    IEnumerator HandleCoinRoutine(int coin)
    {
        if(Singleton<CPlayerHelper>.Instance.Player != null && Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject != null)
        {
            if (this.Team == Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team)
            {
                Singleton<UIManager>.Instance.SetCoin(coin);
            }
        }

        yield return null;
    }

    IEnumerator HandleHealthRoutine(float health)
    {

        Singleton<UIManager>.Instance.SetHealth(health, Team);

        yield return null;
    }

    /// <summary>
    /// Drops the dummy of any item the disconnected player was holding, then shows an offline
    /// figure in the slot for that player's type, on this castle only.
    /// </summary>
    IEnumerator PlayerDisconnectRoutine(string playerId, PlayerType type)
    {
        var players = FindObjectsOfType<Player>();
        var player = players.FirstOrDefault(x => x.PlayerId == playerId);

        // Unity's implicit bool on Object is false for a missing or destroyed Player or held item,
        // so a player who is already gone is skipped.
        if (player && player.HeldItem)
            player.HeldItem.DestroyDummy();

        var p = CTeamHelper.GetPlayer(playerId);
        if (p != null && type != PlayerType.Unsetted)
        {
            if (this.Team == p.Team)
            {
                
                // Slot index is the PlayerType value minus one: a type whose numeric value is 1
                // uses OfflineSlots[0]. Unsetted was excluded above.
                var slot = OfflineSlots[Convert.ToInt32(type) - 1];
                slot.SetActive(true);

                var ch = slot.GetComponent<OfflineCharacter>();
                ch.StartAnimation();
            }
        }

        yield return null;
    }

    /// <summary>
    /// Server-side setup, required before any damage: sets team and health, names the object,
    /// collects the walls and routes their damage into TakeDamage, then registers the castle with
    /// TeamHelper.
    /// </summary>
    public void SetCastle(int team)
    {
        this.NetworkTeam = team;

        // Tutorial games use the scenario's TutorialHealth as maximum health, other games use
        // Health; either way the castle starts full.
        if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "Tutorial")
        {
            this.NetworkMaxHealth = Singleton<GameScenario>.Instance.Game.Castle.TutorialHealth;
            this.NetworkHealth = MaxHealth;
        }
        else
        {
            this.NetworkMaxHealth = Singleton<GameScenario>.Instance.Game.Castle.Health;
            this.NetworkHealth = MaxHealth;
        }

        // Seeds the baseline so the first SetCastleState compares against full health.
        this._previousHealth = Health;

        gameObject.name = "Castle" + team;
        gameObject.tag = "Team" + Team;

        var ct = gameObject.GetComponentInChildren<WallsContainer>();
        this.WallsContainer = ct.gameObject.transform;

        // Indices in BrokenWalls and in SetState refer to positions in this list, so it must keep
        // the order clients see under their Detonator.
        _walls = this.WallsContainer.GetComponentsInChildren<CastleWall>().ToList();
        _wallsTemp = this.WallsContainer.GetComponentsInChildren<CastleWall>().ToList();
        foreach (var wall in _walls)
        {
            // Each wall's Damageable now reports damage to this castle's TakeDamage, replacing any
            // earlier action.
            wall.GetComponent<Damageable>().TakeDamageAction = TakeDamage;

            wall.SetCastle(this);
        }

        SetWaypoints();

        TeamHelper.SetCastle(this);
    }

    /// <summary>
    /// Puts the first child transform tagged Door on this team's entrance layer from
    /// SettingsHelper; when no Door exists nothing changes.
    /// </summary>
    void SetDoor()
    {
        var door = gameObject.GetComponentsInChildren<Transform>().FirstOrDefault(x => x.CompareTag("Door"));
        if (door != null)
        {
            door.gameObject.layer = Singleton<SettingsHelper>.Instance.CastleEntranceLayers[this.Team].ToLayer();
        }
    }

    public void CloseDebugPanel(bool state)
    {
        Singleton<UIManager>.Instance.DebugPanel.SetActive(state);
        Singleton<UIManager>.Instance.PingPanel.enabled = state;
        Singleton<UIManager>.Instance.StatPanel.enabled = state;
    }

    /// <summary>
    /// Keeps only waypoints whose type is neither Unsetted nor SiegeWeapon, assigns them this team
    /// and stores them in Waypoints.
    /// </summary>
    void SetWaypoints()
    {
        var wps = GetComponentsInChildren<XWaypoint>().Where(x => x.Type != WaypointType.Unsetted && x.Type != WaypointType.SiegeWeapon);

        foreach (var wp in wps)
            wp.Team = this.Team;

        this.Waypoints = wps.ToList();
    }

    /// <summary>
    /// Lowers Health by amount through NetworkHealth, updates the wall phase and ends the game at
    /// zero or below. Health is not clamped, so it can go negative.
    /// </summary>
    public void TakeDamage(float amount, bool explode)
    {

        NetworkHealth = this.Health - amount;

        // Set the current state of the castle after wounding the castle
        SetCastleState();

        // OnDead is entered on every hit that leaves health at or below zero.
        if (Health <= 0)
        {
            OnDead();
        }

        if (!AchDamageTaken)
        {
            AchDamageTaken = true;
        }
    }

    /// <summary>
    /// Remembers who repairs and starts a one-second repair tick; cancelling first keeps repeated
    /// calls from stacking tick timers.
    /// </summary>
    public void Repair(Player player)
    {
        this.RepairingBy = player;
        CancelInvoke(nameof(RepairRoutine));
        InvokeRepeating(nameof(RepairRoutine), 1f, 1f);
    }

    /// <summary>
    /// Each tick adds RepairAmountPerSecond times the team's RepairHammer interaction-time total
    /// from DesicionGatesHelper, clamps to MaxHealth and recomputes the wall phase; the ContextMenu
    /// entry also allows one manual tick from the editor.
    /// </summary>
    [ContextMenu("Repair")]
    void RepairRoutine()
    {
        NetworkHealth = this.Health + Singleton<GameScenario>.Instance.Game.Castle.RepairAmountPerSecond *
            Singleton<DesicionGatesHelper>.Instance.GetTotalForPlayers(Team, ObjectProperty.InteractionTime, "RepairHammer", true);
        // Clamping runs after writing the raw sum, so while at full health each tick briefly
        // writes the overflow and then MaxHealth.
        if (Health > MaxHealth)
            NetworkHealth = MaxHealth;

        // Set the current state of the castle after healing the castle
        SetCastleState();
    }

    public void StopRepair()
    {
        this.RepairingBy = null;
        CancelInvoke(nameof(RepairRoutine));
    }

    /// <summary>
    /// Maps health to a wall phase and breaks or restores walls when the phase changes. Example
    /// with MaxHealth 1000: health 990 gives 99%, floor(99/5)=19, phase -3; health 740 gives 74%,
    /// 14, phase 2; health 0 gives phase 16. Only one wall changes per phase change, even when one
    /// hit skips several phases.
    /// </summary>
    void SetCastleState()
    {
        // Calculate the current health
        int health = Convert.ToInt32(100f * Health / MaxHealth);

        // Wall amount to be broken/repaired
        int amount = 1;

        // Castle health broken down to a 16-phase breakdown (wall breaking)
        int state = 16 - System.Convert.ToInt32(System.Math.Floor(health / 5f));

        // Wall breaking phase based on the current health
        this.CastleState = state;

        if (_previousHealth >= Health) // If the current health is not higher than before (breaking a wall)
        {
            // Equal health also lands here, and re-running with an unchanged phase breaks nothing.
            if (_previousState != CastleState)
            {
                ChooseWalls(amount);
            }
        }
        else // If the current health is higher than before (dropping the last broken wall)
        {
            if (this.CastleState > 0)
            {
                if (_previousState != CastleState)
                {
                    // Healing to a new phase above 0 drops the last broken index from the list;
                    // for 0 walls Take(-1) leaves the list empty.
                    BrokenWalls = BrokenWalls.Take(BrokenWalls.Count - amount).ToList();
                    RepairCastle(); // Removes the wall FX
                }
            }
            else // Health is high enough that no wall stays broken
            {
                // At 80% health or more the phase is 0 or below, so every wall is counted as
                // intact again.
                BrokenWalls = new List<int>();
                RepairCastle(); // Removes the wall FX
            }
        }

        _previousHealth = Health;
        _previousState = CastleState;
    }

    /// <summary>
    /// Shuffles all wall indices by a new random Guid each, removes ones already broken and takes
    /// amount of them. When every wall is already broken the list is empty, and an empty SetState
    /// is still sent.
    /// </summary>
    void ChooseWalls(int amount)
    {
        var maxLen = _walls.Count;

        List<int> walls = new List<int>();

        for (int i = 0; i < maxLen; i++)
        {
            walls.Add(i);
        }

        walls = walls
            .OrderBy(x => Guid.NewGuid().ToString())
            .Where(x => !BrokenWalls.Contains(x)).Take(amount).ToList();

        List<int> targetWalls = new List<int>();
        for (int i = 0; i < walls.Count; i++)
        {
            BrokenWalls.Add(walls[i]);
            targetWalls.Add(walls[i]);
        }

        //send to every player of this castle's team
        var players = TeamHelper.GetPlayers(this.Team);

        // Only players on this castle's team receive the explosion, each on its own connection.
        foreach (var player in players)
        {
            SetState(player.connectionToClient, targetWalls);
        }
    }

    /// <summary>
    /// Sends OnCastleDeath to all clients and fires GameEnded locally with this team's number.
    /// </summary>
    public void OnDead()
    {
        if (!IsDead)
        {
            OnCastleDeath(this.Team);
            EventManager.FireLocal<int>(LocalActionTypes.GameEnded, this.Team);
        }
    }

    /// <summary>
    /// Editor context-menu entry that applies 500 damage through the normal damage path.
    /// </summary>
    [ContextMenu("Test Damage")]
    public void TestDamage()
    {
        TakeDamage(500, default);
    }

    #region Game Logic

    [ClientRpc]
    public void OnCastleDeath(int team)
    {
        EventManager.FireLocal<int>(LocalActionTypes.GameEnded, team);
    }

    /// <summary>
    /// Each client starts polling readiness every second until CheckGameIsReady stops it.
    /// </summary>
    [ClientRpc]
    public void AllObjectsCreated()
    {
        InvokeRepeating(nameof(CheckGameIsReady), 1f, 1f);
    }

    /// <summary>
    /// Ready when every CastleObject, GamePlayer and Minion in the scene reports being created; a
    /// kind with no instances counts as ready. Then it marks the game ready, stops the polling and
    /// reports the load to the local player's server object.
    /// </summary>
    void CheckGameIsReady()
    {
        bool objectsReady = false, playersReady = false, minionsReady = false;

        var objects =  FindObjectsOfType<CastleObject>();
        var allObjects = objects.Count();
        var created = objects.Count(x => x.ObjectCreated);

        if(allObjects <= created)
        {
            objectsReady = true;
        }

        var players = FindObjectsOfType<GamePlayer>();
        var allPlayers = players.Count();
        var createdPlayers = players.Count(x => x.PlayerCreated);

        if(allPlayers <= createdPlayers)
        {
            playersReady = true;
        }

        var minions = FindObjectsOfType<Minion>();
        var allMinions = minions.Count();
        var createdMinions = minions.Count(x => x.ChildCreated);

        if (allMinions <= createdMinions)
        {
            minionsReady = true;
        }

        if (objectsReady && playersReady && minionsReady)
        {
            Singleton<GameManager>.Instance.GameIsReady = true;
            CancelInvoke(nameof(CheckGameIsReady));

            // This line dereferences the local player's server object, so it must exist when
            // readiness is reached.
            Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.SetGameAsLoaded();    
        }
    }

    #endregion

    #region Game Methods

    /// <summary>
    /// Reverses the offline slot shown by PlayerDisconnectRoutine, using the same type-minus-one
    /// index.
    /// </summary>
    public void HideOfflineSlot(PlayerType type)
    {
        if (type != PlayerType.Unsetted)
        {
            var slot = OfflineSlots[Convert.ToInt32(type) - 1];
            slot.SetActive(false);
        }
    }

    #endregion

    #region Queue

    [ClientRpc]
    public void AddToQueue(int team, UnitTypes type)
    {

        if (Singleton<CPlayerHelper>.Instance.Player == null || Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject == null)
        {
            return;
        }

        if (this.Team == team && Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            QueuePanel.Instance.AddToQueue(type);

            //TUTORIAL
            if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
            {
                EventManager.FireLocal<TutorialAction>(InteractionType.AssignSoldier, TutorialAction.Create(InteractionType.AssignSoldier, "", null, type));
            }
        }
    }

    [ClientRpc]
    public void CloseSurrenderVote(int team)
    {
        if (this.Team == team)
        {
            Singleton<UIManager>.Instance.CloseSurrenderVote();
        }
    }

    /// <summary>
    /// Shows the gate choice to the local player when on the given team; a Commander's buy menu is
    /// closed first.
    /// </summary>
    [ClientRpc]
    public void ShowDesicionGate(int team, List<DesicionGate> gates)
    {
        if (Singleton<CPlayerHelper>.Instance.Player == null)
        {
            return;
        }

        if (Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            if (Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Type == PlayerType.Commander)
            {
                Singleton<UIManager>.Instance.CloseBuyMenu();
            }

            Singleton<UIManager>.Instance.ShowDesicionGatesPanel(gates);

            // This client writes the synced flag through the property.
            this.NetworkGatesAreActive = true;
        }
    }

    /// <summary>
    /// gatestr is JSON for a PlayerGate. Matching is by Id against the local SelectedGates list,
    /// and the panel whose Option equals option is highlighted.
    /// </summary>
    [ClientRpc]
    public void ActivateDesicionGate(int team, string gatestr, int option)
    {

        var gate = JsonConvert.DeserializeObject<PlayerGate>(gatestr);

        if (Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            var gt = Singleton<DesicionGatesHelper>.Instance.SelectedGates.FirstOrDefault(x => x.Id == gate.Id);
            // A gate already in SelectedGates is ignored, so a repeated activation does not re-add
            // it or restart the close delay. In one process the server's list is the client's and
            // holds the gate just chosen: it is shown, not added again.
            if (gt == null || isServer && option >= 0)
            {
                // Add the selected gate to the local gate list
                if (gt == null) Singleton<DesicionGatesHelper>.Instance.SelectedGates.Add(gate);

                StartCoroutine(delayDecisionGateClose(gate));

                Singleton<UIManager>.Instance.RightPanel.SetData();
                Singleton<UIManager>.Instance.SetCastleHealth(this.Team, Convert.ToInt32(this.MaxHealth), Convert.ToInt32(this.Health));


                var gatepanel = FindObjectsOfType<DesicionGatePanel>().FirstOrDefault(x => x != null && x.Option == option);

                if (gatepanel != null)
                    gatepanel.highlight.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Leaves the chosen highlight visible for two seconds, then resets the gate panel, hides it
    /// and clears GatesAreActive.
    /// </summary>
    IEnumerator delayDecisionGateClose(PlayerGate gate)
    {
        yield return new WaitForSeconds(2);

        Singleton<UIManager>.Instance.DesicionGatesPanel.GetComponent<DesicionGatePanelUi>().SelectedGate = false;
        Singleton<UIManager>.Instance.DesicionGatesPanel.GetComponent<DesicionGatePanelUi>().CloseHighlights();
        Singleton<UIManager>.Instance.DesicionGatesPanel.SetActive(false);

        this.NetworkGatesAreActive = false;
    }

    /// <summary>
    /// Removes the local selected gate whose Guid matches, only for the local player's team; an
    /// unknown guid changes nothing.
    /// </summary>
    [ClientRpc]
    public void DeActivateDesicionGate(int team, string guid)
    {
        if (Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            var def = Singleton<DesicionGatesHelper>.Instance.SelectedGates.FirstOrDefault(x => x.Guid == guid);
            if (def != null)
                Singleton<DesicionGatesHelper>.Instance.SelectedGates.Remove(def);
        }
    }

    /// <summary>
    /// Rebuilds one player's queue panel in order: the team's Trash unit as its old type, then the
    /// first idle regular minion with its equipment, then each queued entry in data.
    /// </summary>
    [TargetRpc]
    public void AddToQueue(NetworkConnectionToClient cnn, int team, List<QueueData> data)
    {
        if (this.Team == team && Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            // The true argument is passed only for this trash entry; afterwards the first soldier
            // panel is cleaned and redrawn.
            var trash = FindObjectsOfType<Unit>().FirstOrDefault(x => x.Team == team && x.Type == UnitTypes.Trash);
            if (trash != null && QueuePanel.Instance != null)
            {
                QueuePanel.Instance.AddToQueue(trash.OldType, true); 

                var soldierPanel = QueuePanel.Instance.soldierPanels.FirstOrDefault();

                if(soldierPanel != null)
                {
                    soldierPanel.Clean();
                    soldierPanel.UpdatePanel();
                }                
            }

            // Candidate minion is the first idle one of this team that is not a dummy, siege
            // weapon, unsetted or trash unit.
            var minion = FindObjectsOfType<Minion>().FirstOrDefault(x =>
                                                x.Team == team && 
                                                x.State == UnitState.Idle && 
                                                x.Type != UnitTypes.Dummy && 
                                                x.Type != UnitTypes.SiegeWeapon && 
                                                x.Type != UnitTypes.Unsetted && 
                                                x.Type != UnitTypes.Trash);

            if (minion != null && QueuePanel.Instance != null)
            {
                QueuePanel.Instance.AddToQueue(minion.Type);
                foreach (var equip in minion.Equipments)
                {
                    QueuePanel.Instance.Equip(equip.Type);
                }
            }

            foreach (var d in data)
            {
                if(QueuePanel.Instance != null)
                {
                    QueuePanel.Instance.AddToQueue(d.UnitType);
                }
            }
        }
    }

    /// <summary>
    /// Adds the item type to the queue panel's equipment for the local player's team; in tutorials
    /// TutorialHelper is told about the wear first.
    /// </summary>
    [ClientRpc]
    public void EquipMinion(int team, XItem po)
    {

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }


        if (this.Team == team && Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
            {
                FindObjectOfType<TutorialHelper>().OnMinionWear(po);
            }

            QueuePanel.Instance.Equip(po.Type);
        }
    }

    /// <summary>
    /// Removes an entry from the local queue panel when the local player is on the given team.
    /// </summary>
    [ClientRpc]
    public void MinionFall(int team)
    {
        if (this.Team == team && Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team == team)
        {
            QueuePanel.Instance.RemoveFromQueue();
        }
    }
    #endregion

    #region Player Actions

    /// <summary>
    /// This and the following action RPCs wait until the game has loaded, then turn the server
    /// action into a local EventManager PlayerAction; some also raise tutorial events.
    /// </summary>
    [ClientRpc]
    public void ActivateMove(string o, string playerId, int team)
    {

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.StartMove, PlayerAction.Create(o, null, playerId, team, null));
    }

    /// <summary>
    /// A drop ends the move and, in tutorials, counts both as a Move and as a BuyPlace step.
    /// </summary>
    [ClientRpc]
    public void ActivateDrop(string o, string playerId, int team, bool isCancel)
    {

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.EndMove, PlayerAction.Create(o, null, playerId, team, isCancel));

        //TUTORIAL
        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            EventManager.FireLocal<TutorialAction>(InteractionType.Move, TutorialAction.Create(InteractionType.Move, o , null, UnitTypes.Unsetted));
            EventManager.FireLocal<TutorialAction>(InteractionType.BuyPlace, TutorialAction.Create(InteractionType.BuyPlace, o, null, UnitTypes.Unsetted));
        }
    }

    [ClientRpc]
    public void ActivatePick(string o, XItem po, string playerId, int team)
    {

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.PickItem, PlayerAction.Create(o, po, playerId, team, null));

        if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            EventManager.FireLocal<TutorialAction>(InteractionType.Pick, TutorialAction.Create(InteractionType.Pick, o, po, UnitTypes.Unsetted));
        }
    }

    [ClientRpc]
    public void ActivatePut(string o, XItem po, string playerId, int team)
    {

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.PutItem, PlayerAction.Create(o, po, playerId, team, null));
        if(Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
        {
            EventManager.FireLocal<TutorialAction>(InteractionType.Put, TutorialAction.Create(InteractionType.Put, o, po, UnitTypes.Unsetted));
        }
    }

    [ClientRpc]
    public void ActivateMinionWear(string playerId, int team)
    {

        if (!CPlayerHelper.GameIsLoadad())
        {
            return;
        }

        EventManager.FireLocal<PlayerAction>(LocalActionTypes.MinionWear, PlayerAction.Create(null, null, playerId, team, null));
    }
    #endregion
}
