/*
 * Runs one castle building or station over the network. Mirror SyncVars and a SyncDictionary of
 * stored goods replicate its state. On the server, SetData copies a declaration in, goods are
 * taken and handed out, and named coroutines run timed processing, interaction, burning, cleaning,
 * upgrading and selling; they change the synced fields and fire ClientRpcs. On clients, the hooks
 * on Level and IsWorking rebuild the child model and show or remove progress bars, and the RPC
 * handlers create or destroy the visible goods in the model's slots through LocalObjects. The
 * Level hook rebuilds the model only after CreateChildRoutine has run once and set ObjectCreated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class CastleObject : NetworkBehaviour
{
    #region Fields
    [SyncVar] public string AssetId;
    [SyncVar] public int Team;
    [SyncVar] public XItemTypes Type;
    [SyncVar(hook = nameof(HandleLevel))] public int Level;
    /// <summary>
    /// Setting through this property also calls HandleLevel locally whenever the value changes;
    /// assigning Level directly, as SetData does, skips that local call.
    /// </summary>
    public int NetworkLevel { get => Level; set { var old = Level; Level = value; if (old != value) HandleLevel(old, value); } }
    [SyncVar] public int Capacity;
    /// <summary>
    /// A plain pass-through with no hook, like the NetworkInteractionTime, NetworkIsBusy,
    /// NetworkMoving and NetworkSiegeWeaponCount wrappers below.
    /// </summary>
    public int NetworkCapacity { get => Capacity; set => Capacity = value; }
    [SyncVar] public bool IsInteractable;
    [SyncVar] public bool Purchasable;
    [SyncVar] public bool IsMoveable;
    [SyncVar] public bool RequiresSpace;
    [SyncVar] public bool IsDestroyable;
    [SyncVar] public bool IsUpgradeable;
    [SyncVar] public bool IsInfinite;
    [SyncVar] public bool IsCleanable;
    [SyncVar] public bool IsBurnable;
    [SyncVar] public bool IsPickable;
    [SyncVar] public bool IsNonfunctional;
    [SyncVar] public float InteractionTime;
    public float NetworkInteractionTime { get => InteractionTime; set => InteractionTime = value; }
    [SyncVar] public float BurnTime;
    [SyncVar] public bool ForceShownIndicator;
    [SyncVar] public IndicatorType IndicatorType;
    [SyncVar] public bool HasProcess;
    [SyncVar] public CastleObjectProcess Process;
    [SyncVar(hook = nameof(HandleWork))] public bool IsWorking;
    /// <summary>
    /// Same pattern as NetworkLevel: server code that sets IsWorking through this property also
    /// runs HandleWork's progress-bar logic locally when the value flips.
    /// </summary>
    public bool NetworkIsWorking { get => IsWorking; set { var old = IsWorking; IsWorking = value; if (old != value) HandleWork(old, value); } }
    [SyncVar] public bool IsBusy;
    public bool NetworkIsBusy { get => IsBusy; set => IsBusy = value; }
    [SyncVar] public string Name;
    [SyncVar] public bool Moving;
    public bool NetworkMoving { get => Moving; set => Moving = value; }
    [SyncVar] public bool Upgrading;
    [SyncVar] public bool Selling;
    [SyncVar] public float Price;
    [SyncVar] public int Index;
    [SyncVar] public int SiegeWeaponCount;
    public int NetworkSiegeWeaponCount { get => SiegeWeaponCount; set => SiegeWeaponCount = value; }

    /// <summary>
    /// The replicated goods held by the object. In this class it changes only through the
    /// AddToStorage, RemoveFromStorage, AddMultipleToStorage and ClearStorage calls that also
    /// receive this object.
    /// </summary>
    public readonly SyncDictionary<string, XItem> StoredObjects = new SyncDictionary<string, XItem>();
    /// <summary>
    /// Client-side map from goods to their instantiated GameObjects. It is not synced; the RPC
    /// handlers below fill and empty it.
    /// </summary>
    public LocalStorage LocalObjects = new LocalStorage();
    public Item ItemObj;
    public XItem CurrentGood;
    public GameObject ProgressionSlider;
    public UIPosition uiPosition;
    public Vector2 offset;
    public string CurrentPlayer;
    public string ObjectKey;
    public bool ObjectCreated;
    /// <summary>
    /// Holds the id of the player whose upgrade or sale is pending, for the delayed routine to use.
    /// Cleared on completion or cancel.
    /// </summary>
    string _upgradingBy;
    string _sellingBy;
    public Player Interactor;
    PersistentIndicator Indicator;
    #endregion

    #region Events

    /// <summary>
    /// Runs on clients at the end of a process. A good in any state other than Broken raises a
    /// local success event; a Broken good raises an error event.
    /// </summary>
    void NotifyGood(XItem good)
    {
        if (good.CurrentState != ProductionGoodState.Broken)
        {
            var response = GameResponse.Ok("your " + good.ResourceName + " process completed");
            EventManager.FireLocal<GameResponse>(LocalActionTypes.Success, response);
        }
        else
        {
            var response = GameResponse.Error("your " + good.ResourceName + " broken");
            EventManager.FireLocal<GameResponse>(LocalActionTypes.Error, response);
        }
    }

    /// <summary>
    /// The old and new values are ignored. The model for the current Level is rebuilt, but only
    /// once the first CreateChildRoutine has set ObjectCreated.
    /// </summary>
    public void HandleLevel(int o, int n)
    {
        if (ObjectCreated)
        {
            StartCoroutine(CreateChildRoutine());
        }
    }
    #endregion

    /// <summary>
    /// Returns null for an unknown id instead of letting the dictionary indexer throw.
    /// </summary>
    public XItem GetGood(string goodId)
    {
        if (StoredObjects.ContainsKey(goodId))
        {
            return StoredObjects[goodId];
        }
        return null;
    }

    #region Upgrade
    /// <summary>
    /// Started by name so that CancelUpgrade can stop it by the same name; Unity's
    /// StopCoroutine(string) only stops coroutines started that way.
    /// </summary>
    [Server]
    public void Upgrade(string playerId)
    {
        _upgradingBy = playerId;
        Upgrading = true;
        StartCoroutine(nameof(UpgradeRoutine));
    }

    IEnumerator UpgradeRoutine()
    {
        // The balance is checked only after the wait, so money spent by others during the wait can
        // still make the upgrade fail at the end.
        yield return new WaitForSeconds(Singleton<GameScenario>.Instance.Game.ObjectUpgradeTime);
        var player = TeamHelper.GetPlayer(Team, _upgradingBy);

        // The cost of leaving the current level is Upgrades[Level]. For example, at Level 1 it
        // reads Upgrades[1]; after the increment the spend at the end reads Upgrades[Level - 1],
        // which is the same entry, so the amount charged equals the amount checked.
        var currentLevelCost = GameScenario.GetObjectDecleration(Type, Team).Upgrades[Level].UpgradeCost;

        if (!Singleton<EconomyHelper>.Instance.CheckBalance(Team, currentLevelCost))
        {
            player.ActivateError(player.connectionToClient, GameResponse.Error("insufficient funds for upgrade"));
            _upgradingBy = null;
            Upgrading = false;
            StopCoroutine(nameof(UpgradeRoutine));
        }
        else
        {
            // Set through NetworkLevel so that HandleLevel also runs here and rebuilds the model
            // when ObjectCreated is set.
            NetworkLevel = Level + 1;
            var decleration = GameScenario.GetObjectDecleration(Type, Team);
            // Capacity and InteractionTime are read from the entry of the new level, since Level
            // has already been incremented.
            Capacity = decleration.Upgrades[Level].Capacity;
            InteractionTime = decleration.Upgrades[Level].InteractionTime;
            Upgrading = false;
            player.ActivateUpgradeCastleObjectCompleted(AssetId, Team);

            // For an infinite source, the first stored good keeps its current state and is given
            // the new Level through UpdateState.
            if (IsInfinite)
            {
                var first = StoredObjects.FirstOrDefault();
                if (first.Value != null)
                {
                    first.Value.UpdateState(
                        first.Value.CurrentState, this,
                        Level
                        );
                }
            }

            Singleton<EconomyHelper>.Instance.Spend(Team, decleration.Upgrades[Level - 1].UpgradeCost);
            // Runs before _upgradingBy is cleared because it needs that player id.
            CheckAchievement(_upgradingBy);
            _upgradingBy = null;
        }
    }

    /// <summary>
    /// Compares the new Level with the last upgrade index of the declaration. For example, with
    /// three Upgrades entries, reaching Level 2 grants the Oven, Tent or Stable achievement. For
    /// OreSource the target is one less than the numeric value of ResourceLevel.Diamond.
    /// </summary>
    void CheckAchievement(string playerId)
    {
        var player = TeamHelper.GetPlayer(Team, playerId);
        if (player != null)
        {
            if (Type == XItemTypes.OreSource && Level == Convert.ToInt32(ResourceLevel.Diamond) - 1)
            {
                // The achievement goes only to the upgrading player's own connection.
                var conn = player.GetComponent<NetworkIdentity>().connectionToClient;
                player.ActivateAchievement(conn, Achievements.Upgrade_resource_until_diamond);
            }
            else if (Type == XItemTypes.Oven)
            {
                var decleration = GameScenario.GetObjectDecleration(XItemTypes.Oven, Team);
                if (Level == decleration.Upgrades.Count - 1)
                {
                    var conn = player.GetComponent<NetworkIdentity>().connectionToClient;
                    player.ActivateAchievement(conn, Achievements.Upgrade_oven_until_3);
                }
            }
            else if (Type == XItemTypes.Tent)
            {
                var decleration = GameScenario.GetObjectDecleration(XItemTypes.Tent, Team);
                if (Level == decleration.Upgrades.Count - 1)
                {
                    var conn = player.GetComponent<NetworkIdentity>().connectionToClient;
                    player.ActivateAchievement(conn, Achievements.Upgrade_tent_until_3);
                }
            }
            else if (Type == XItemTypes.Stable)
            {
                var decleration = GameScenario.GetObjectDecleration(XItemTypes.Stable, Team);
                if (Level == decleration.Upgrades.Count - 1)
                {
                    var conn = player.GetComponent<NetworkIdentity>().connectionToClient;
                    player.ActivateAchievement(conn, Achievements.Upgrade_stable_until_4);
                }
            }
        }

    }

    /// <summary>
    /// No refund is needed, because money is spent only at the end of UpgradeRoutine.
    /// </summary>
    [Server]
    public void CancelUpgrade()
    {
        Upgrading = false;
        _upgradingBy = null;
        StopCoroutine(nameof(UpgradeRoutine));
    }
    #endregion

    #region Sell

    [Server]
    public void Sell(string playerId)
    {
        _sellingBy = playerId;
        Selling = true;
        StartCoroutine(nameof(SellRoutine));
    }

    /// <summary>
    /// After ObjectSellTime, EconomyHelper.Sell receives this object. The player is looked up
    /// before the network destroy. Unity defers destruction to the end of the frame, so the
    /// remaining statements still run.
    /// </summary>
    IEnumerator SellRoutine()
    {
        yield return new WaitForSeconds(Singleton<GameScenario>.Instance.Game.ObjectSellTime);
        Singleton<EconomyHelper>.Instance.Sell(Team,this);
        Selling = false;
        var player = TeamHelper.GetPlayer(Team, _sellingBy);
        NetworkServer.Destroy(gameObject);
        _sellingBy = null;
        player.ActivateSellCompleted(AssetId, Team);
    }

    [Server]
    public void CancelSell()
    {
        Selling = false;
        _sellingBy = null;
        StopCoroutine(nameof(SellRoutine));
    }
    #endregion

    #region Network Functions
    /// <summary>
    /// Server-only setup from a declaration item. Each instance gets a fresh random AssetId. The
    /// per-level values Capacity, InteractionTime, BurnTime and Price come from
    /// item.Upgrades[item.Level], so that entry must exist.
    /// </summary>
    [Server]
    public void SetData(XItem item)
    {
        AssetId = Guid.NewGuid().ToString();
        Team = item.Team;
        Type = item.Type;
        Level = item.Level;
        Capacity = item.Upgrades[Level].Capacity;
        IsInteractable = item.IsInteractable;
        Purchasable = item.IsPurchasable;
        IsMoveable = item.IsMoveable;
        RequiresSpace = item.RequiresSpace;
        IsDestroyable = item.IsDestroyable;
        IsUpgradeable = item.IsUpgradeable;
        IsInfinite = item.IsInfinite;
        InteractionTime = item.Upgrades[Level].InteractionTime;
        ForceShownIndicator = item.ForceShownIndicator;
        IndicatorType = item.IndicatorType;
        BurnTime = item.Upgrades[Level].BurnTime;
        IsCleanable = item.IsCleanable;
        IsNonfunctional = item.IsNonfunctional;
        HasProcess = item.HasProcess;
        Process = item.Process;
        IsBurnable = item.IsBurnable;
        IsPickable = item.IsPickable;
        Name = item.ResourceName;
        Price = item.Upgrades[Level].Price;
        uiPosition = item.UI.Position;
        ObjectKey = item.ObjectKey;
        offset = new Vector2(item.UI.OffsetX, item.UI.OffsetY);
    
        // The server drives the transform, and clients only receive it.
        gameObject.GetComponent<NetworkTransform>().syncDirection = SyncDirection.ServerToClient;
    }

    /// <summary>
    /// Checks only the first stored entry, in two directions. Either the stored good's declaration
    /// is a CombineMainItem whose CombineWith is po's type, or po's declaration is a
    /// CombineMainItem whose CombineWith is the stored good's type.
    /// </summary>
    [Server]
    public bool CheckCombine(XItem po, bool update = false)
    {

        if (po == null)
        {
            return false;
        }
        XItem goodForCombine = null;
        XItem otherGood = null;

        if (StoredObjects.Count > 0)
        {
            var first = StoredObjects.FirstOrDefault();
            var producedGood = first.Value;
            var firstDeclaration = GameScenario.GetObjectDecleration(producedGood.Type, Team);
            if (firstDeclaration.Process.CombineMainItem && firstDeclaration.Process.CombineWith == po.Type)
            {
                goodForCombine = producedGood;
                otherGood = po;
            }
        }

        if (goodForCombine == null)
        {
            if (StoredObjects.Count > 0)
            {
                var first = StoredObjects.FirstOrDefault();
                var producedGood = first.Value;
                var firstDeclaration = GameScenario.GetObjectDecleration(po.Type, Team);
                if (firstDeclaration.Process.CombineMainItem && firstDeclaration.Process.CombineWith == producedGood.Type)
                {
                    goodForCombine = po;
                    otherGood = producedGood;
                }
            }
        }

        // The main good must still be Unready, so a Ready or Broken main returns false. With
        // update false this is only a test; with update true both goods are removed and only the
        // main good is re-added, marked Ready.
        if (goodForCombine != null && goodForCombine.CurrentState == ProductionGoodState.Unready)
        {
            if (update)
            {
                StoredObjects.RemoveFromStorage(goodForCombine, this);
                StoredObjects.RemoveFromStorage(otherGood, this);
                goodForCombine.CurrentState = ProductionGoodState.Ready;
                StoredObjects.AddToStorage(goodForCombine, this, goodForCombine.Level);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Client-side preview. Unlike CheckCombine it ignores CombineMainItem, searches every stored
    /// good, and returns false for nonfunctional objects.
    /// </summary>
    [Client]
    public bool CheckCombineOnClient(XItem po)
    {
        if (po == null ||  IsNonfunctional)
        {
            return false;
        }

        var poDecleration = GameScenario.GetObjectDecleration(po.Type, Team);

        var combineWith = poDecleration.Process.CombineWith;
        var found = StoredObjects.FirstOrDefault(x => x.Value.Type == combineWith && x.Value.CurrentState == ProductionGoodState.Unready);
        if (found.Value != null)
        {
            return true;
        }

        // This second lookup drops the Unready filter, so the result is true whenever any stored
        // good has po's CombineWith type.
        found = StoredObjects.FirstOrDefault(x => x.Value.Type == combineWith);
        return found.Value != null;
    }

    /// <summary>
    /// An asset id unknown to PGHelper is ignored. CurrentGood and CurrentPlayer are kept for
    /// ProcessRoutine, which reads them after its wait. Processing starts only on objects with
    /// HasProcess.
    /// </summary>
    [Server]
    public void TakeGood(string assetId, string playerId)
    {
        var po = Singleton<PGHelper>.Instance.Get(assetId);
       
        if (po == null)
        {
            return;    
        }

        CurrentGood = po;
        CurrentPlayer = playerId;
        StoredObjects.AddToStorage(po, this, po.Level);

        if (HasProcess)
        {
            StartCoroutine(nameof(ProcessRoutine));
        }      
    }


    [Server]
    public void GiveGood(string assetId)
    {
        var po = Singleton<PGHelper>.Instance.Get(assetId);
       
        if (po == null)
        {
            return;    
        }

        // Infinite objects keep the good, so handing one out never empties them.
        if (!IsInfinite)
        {
            StoredObjects.RemoveFromStorage(po, this);
        }


        // Taking a good out of a processing object, or one still working (an anvil's burn timer),
        // aborts any running process or burn timer and clears the busy flags.
        if (HasProcess || IsWorking)
        {
            NetworkIsWorking = false;
            IsBusy = false;
            StopCoroutine(nameof(ProcessRoutine));
            StopCoroutine(nameof(BurnItemRoutine));
        }
    }

    /// <summary>
    /// Has an effect only on objects with HasProcess. It empties storage as well as stopping the
    /// process and burn routines and clearing the flags.
    /// </summary>
    public void ForceStopObject()
    {
        if (HasProcess)
        {
            StoredObjects.ClearStorage(this);
            NetworkIsWorking = false;
            IsBusy = false;
            StopCoroutine(nameof(ProcessRoutine));
            StopCoroutine(nameof(BurnItemRoutine));
        }
    }

    /// <summary>
    /// The wait uses InteractionTime from the declaration's current level, not the synced
    /// InteractionTime field. After the wait, CurrentGood is replaced by Amount goods of the first
    /// output's type and state at the input's level. For example, the output {Type X, Ready, Amount
    /// 2} with a level-1 input leaves two Ready X goods at level 1.
    /// </summary>
    public IEnumerator ProcessRoutine()
    {
        NetworkIsWorking = true;
        IsBusy = true;
      
        var declaration = GameScenario.GetObjectDecleration(Type, Team);

        var interactionTime = declaration.Upgrades[Level].InteractionTime;

        ActivateStartProcess(AssetId, CurrentPlayer, Team);
        yield return new WaitForSeconds(interactionTime);

        var result = Process.Outputs.FirstOrDefault();
         
        var currentLevel = CurrentGood.Level;
        StoredObjects.RemoveFromStorage(CurrentGood, this);

        var mulCount = result.Amount;
       

        if (CurrentGood != null)
        {
            CurrentGood.CurrentState = result.State;
        }

        StoredObjects.AddMultipleToStorage(result.Type, result.State, mulCount, this, currentLevel);
        // Burnable objects stay working while the burn timer runs; other objects stop working now.
        // IsBusy is cleared in both cases.
        if (IsBurnable)
        {
            StartCoroutine(nameof(BurnItemRoutine));
        }
        else
        {
            NetworkIsWorking = false;
        }
        IsBusy = false;
        ActivateEndProcess(AssetId, CurrentPlayer, Team);
    }

    /// <summary>
    /// For a Ballista, only the interactor is recorded. A functional object that is not cleanable
    /// processes its first stored good. A nonfunctional object only runs the timed routine. A
    /// cleanable object removes one good every InteractionTime seconds until it is empty.
    /// </summary>
    [Server]
    public void StartInteract(Player player)
    {
        Interactor = player;
        if (Type == XItemTypes.Ballista)
        {
            return;
        }

        if (!IsCleanable && !IsNonfunctional)
        {
            var first = StoredObjects.FirstOrDefault();
            CurrentGood = first.Value;
            StartCoroutine(nameof(StartInteractRoutine));
        }
        else if (IsNonfunctional)
        {
            StartCoroutine(nameof(StartInteractRoutine));
        }
        else
        {
            InvokeRepeating(nameof(StartCleanRoutine), InteractionTime, InteractionTime);
        }
    }

    [Server]
    public void StopInteract()
    {
        // Nonfunctional objects return early. Their flags are reset by StartInteractRoutine itself
        // at the end of its wait.
        if (IsNonfunctional)
        {
            return;
        }

        NetworkIsWorking = false;
        IsBusy = false;
        if (Interactor != null)
        {
            Interactor.ActivateEndInteract(AssetId, Team);
            Interactor = null;
        }

        StopCoroutine(nameof(StartInteractRoutine));
        StopCoroutine(nameof(BurnItemRoutine));
        CancelInvoke(nameof(StartCleanRoutine));
    }

    /// <summary>
    /// Each repeat removes the last stored value. Once storage is empty, StopInteract cancels the
    /// repeat.
    /// </summary>
    void StartCleanRoutine()
    {
        if (StoredObjects.Count > 0)
        {
            StoredObjects.RemoveFromStorage(StoredObjects.Values.Last(), this);
        }
        else
        {
            StopInteract();
        }
    }

    IEnumerator StartInteractRoutine()
    {
        NetworkIsWorking = true;
        IsBusy = true;
        yield return new WaitForSeconds(InteractionTime);

        if (IsNonfunctional)
        {
            NetworkIsWorking = false;
            IsBusy = false;
        }
        else
        {
            CastleObjectResult result = null;
            // A single output applies to any good. Otherwise the output whose Type matches the
            // current good is used.
            if (Process.Outputs.Count == 1)
            {
                result = Process.Outputs.FirstOrDefault();
            }
            else
            {
                result = Process.Outputs.FirstOrDefault(x => x.Type == CurrentGood.Type);
            }

            // An output Type of None changes the good in place through UpdateState. Any other type
            // replaces the good with Amount new goods at the same level.
            if (result.Type == XItemTypes.None)
            {
                CurrentGood.UpdateState(result.State,this, CurrentGood.Level);
            }
            else
            {
                var level = CurrentGood.Level;
                StoredObjects.RemoveFromStorage(CurrentGood, this);
                StoredObjects.AddMultipleToStorage(result.Type, result.State, result.Amount, this, level);
            }

            IsBusy = false;
            // IsWorking stays true until the burn timer ends or StopInteract cancels it.
            StartCoroutine(nameof(BurnItemRoutine));
        }
    }

    /// <summary>
    /// After BurnTime the storage collapses to one Broken good. With more than one stored good, the
    /// first is cloned, storage is cleared and only the broken clone is added back; for example,
    /// three goods become one broken good. A single good is marked Broken in place.
    /// </summary>
    IEnumerator BurnItemRoutine()
    {
        yield return new WaitForSeconds(BurnTime);

        if (StoredObjects.Count > 1)
        {
            var good = StoredObjects.FirstOrDefault().Value.Clone();
            good.CurrentState = ProductionGoodState.Broken;
            StoredObjects.ClearStorage(this);
            StoredObjects.AddToStorage(good, this, good.Level);
        }
        else
        {
            var firstItem = StoredObjects.FirstOrDefault().Value;
            firstItem.UpdateState(ProductionGoodState.Broken, this, firstItem.Level);
        }
        NetworkIsWorking = false;
        IsBusy = false;
    }

    #endregion

    #region Client Functions
    /// <summary>
    /// The hook arguments are ignored. The routine reads the current IsWorking value.
    /// </summary>
    public void HandleWork(bool o, bool n)
    {
        StartCoroutine(HandleWorkRoutine());
    }

    IEnumerator HandleWorkRoutine()
    {
        
        // The bar type depends on the object: an Anvil gets Forging, an Oven gets Processing, and
        // the four molds get Cooling. Other types get no bar. When IsWorking becomes false, the
        // existing bar is destroyed.
        if (IsWorking)
        {
            if (Type == XItemTypes.Anvil)
            {
                var prefab = Resources.Load<GameObject>("Shared/UI/ProductionProgressBar");
                ProgressionSlider = Instantiate(prefab, Singleton<SettingsHelper>.Instance.PersistentPanel);
                ProgressionSlider.GetComponent<ProducingProgressBar>().Init(this, ProductionType.Forging);
            }
            else if (Type == XItemTypes.Oven)
            {
                var prefab = Resources.Load<GameObject>("Shared/UI/ProductionProgressBar");
                ProgressionSlider = Instantiate(prefab, Singleton<SettingsHelper>.Instance.PersistentPanel);
                ProgressionSlider.GetComponent<ProducingProgressBar>().Init(this, ProductionType.Processing);
            }
            else if (Type == XItemTypes.ArmorMold ||Type == XItemTypes.ShieldMold ||
                     Type == XItemTypes.SwordMold ||Type == XItemTypes.ArbaletMold)
            {
                var prefab = Resources.Load<GameObject>("Shared/UI/ProductionProgressBar");
                ProgressionSlider = Instantiate(prefab, Singleton<SettingsHelper>.Instance.PersistentPanel);
                ProgressionSlider.GetComponent<ProducingProgressBar>().Init(this, ProductionType.Cooling);
            }
        }
        else
        {
            if (ProgressionSlider != null)
            {
                Destroy(ProgressionSlider);
            }
        }
        yield return null;
    }

    public void ShowItemActionBar(ItemActionType type)
    {
        var prefab = Resources.Load<GameObject>("Shared/UI/ProductionProgressBar");
        // Unlike the other bars, this one is parented to the UIManager main panel rather than the
        // persistent panel.
        ProgressionSlider = Instantiate(prefab, Singleton<UIManager>.Instance.MainPanel.transform);
        ProgressionSlider.GetComponent<ProducingProgressBar>().Init(type, this);
    }

    [ClientRpc]
    public void ShowProduceBar(ProductionType type, float time, string assetId)
    {
        if (!CPlayerHelper.GameIsLoadad()) return;

        // The RPC reaches every client, and only the instance whose AssetId matches builds the
        // bar.
        if (AssetId == assetId)
        {
            var prefab = Resources.Load<GameObject>("Shared/UI/ProductionProgressBar");
            ProgressionSlider = Instantiate(prefab,  Singleton<SettingsHelper>.Instance.PersistentPanel);
            ProgressionSlider.GetComponent<ProducingProgressBar>().Init(type, time, this);
        }
    }

    public void DestroySlider()
    {
        // Tent bars are kept, so DestroySlider never removes them.
        if (ProgressionSlider != null && Type != XItemTypes.Tent)
        {
            Destroy(ProgressionSlider);
        }
    }

    [ClientRpc]
    public void ActivateStartProcess(string assetId, string playerId, int team)
    {
        // Ignored until the game is loaded, both by the static check and by the local player's
        // server object.
        if (!CPlayerHelper.GameIsLoadad()) return;

        if (!Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.GameIsLoaded)
        {
            return;
        }

        var action = PlayerAction.Create(assetId, null, playerId, team, null);
        EventManager.FireLocal<PlayerAction>(LocalActionTypes.StartProcess, action);
    }

    [ClientRpc]
    public void ActivateEndProcess(string assetId,string playerId, int team)
    {
        if (!CPlayerHelper.GameIsLoadad()) return;

        if (Singleton<CPlayerHelper>.Instance.Player == null || Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject == null)
        {
            return;
        }

        if (!Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.GameIsLoaded)
        {
            return;
        }

        // Falls back to the first stored good when CurrentGood is null on this client.
        NotifyGood(CurrentGood ?? StoredObjects.Values.First());
  
        // Shows the first local object when processing ends. Goods put in under HideObjectOnPut
        // stay inactive until this point.
        LocalObjects.Objects.First().Obj.SetActive(true);
        var action = PlayerAction.Create(assetId, null, playerId, team, null);
        EventManager.FireLocal<PlayerAction>(LocalActionTypes.EndProcess, action);
    }

    /// <summary>
    /// Builds visuals for every stored good under this object's own slots. The slot index is
    /// LocalObjects.Count() - 1. When that index passes the last slot it wraps to slot 0, and when
    /// the count equals the number of slots it uses the last slot. For example, with 2 slots, goods
    /// go to slot 0, then slot 1, then slot 0 again.
    /// </summary>
    public void SetDefaultProductionGoods()
    {
        int count = -1;

        var castleSlots = GetComponentsInChildren<CastleObjectSlot>().ToList();
        var goods = StoredObjects.Values.ToList();
        foreach (var good in goods)
        {
            count++;
            var prefabStr = good.ResourceFullPath();
            var prefab = Resources.Load<GameObject>(prefabStr);
            var obj = Instantiate(prefab);
            var pg = obj.GetComponent<ProductionGood>();
            pg.SetData(good);
            obj.name = good.Type.ToString();
            obj.transform.SetParent(transform);

            LocalObjects.AddOrUpdate(good, obj);
            count = LocalObjects.Count() - 1;

            if (castleSlots.Count - 1 < count)
            {
                count = 0;
            }
            else if (LocalObjects.Count() == castleSlots.Count)
            {
                count = castleSlots.Count - 1;
            }

            obj.transform.SetParent(castleSlots[count].transform);
            obj.transform.position = Vector3.zero;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = castleSlots[count].transform.localRotation;
            // The world rotation is assigned last and is the value that takes effect, so the good
            // matches the slot's orientation.
            obj.transform.rotation = castleSlots[count].transform.rotation;
            var outline = pg.Outline;
            if (outline != null)
            {
                // Outlines are enabled only when the building model is a Mold.
                outline.enabled = ItemObj is Mold;
            }
        }
    }

    [ClientRpc]
    public void RemoveProductionGood(List<XItem> goods)
    {
        _RemoveProductionGood(goods);
    }

    /// <summary>
    /// Destroys each good's mapped object and drops it from LocalObjects. Destroy is deferred, so
    /// the component can still be read after the call. When the last local object goes, OnItemEmpty
    /// receives it. Goods missing from the map are searched for among the children by AssetId.
    /// </summary>
    void _RemoveProductionGood(List<XItem> goods)
    {
        foreach (var good in goods)
        {  
            var obj = LocalObjects.GetGameObject(good.AssetId);
      
            if (obj != null)
            {
                var pg = obj.GetComponent<ProductionGood>().Pg;
                var castleSlot = pg.CurrentSlot;
                Destroy(obj);
                LocalObjects.Remove(good);
                if (LocalObjects.Count() < 1)
                {
                    var productionGood = obj.GetComponent<ProductionGood>();
                    if (ItemObj != null)
                    {ItemObj.OnItemEmpty?.Invoke(productionGood);}
                }
            }
            else
            {
                var pg = GetComponentsInChildren<ProductionGood>().FirstOrDefault(x => x.Pg != null && x.Pg.AssetId == good.AssetId);
                if (pg != null)
                {
                    Destroy(pg.gameObject);            
                }
            }     
        }
    }


    /// <summary>
    /// Sends to all clients; the TargetRpc overload below sends to a single connection.
    /// </summary>
    [ClientRpc]
    public void CreateProductionGood(List<XItem> goods, bool regenerate)
    {
        _CreateProductionGood(goods, regenerate);
    }



    [TargetRpc]
    public void CreateProductionGood(NetworkConnectionToClient cnn,List<XItem> goods, bool regenerate)
    {
        _CreateProductionGood(goods, regenerate);
    }

    /// <summary>
    /// Appends to LocalObjects and places each good in the new model's slots with the same index
    /// rule as SetDefaultProductionGoods. A good beyond the last slot goes to slot 0 with zero
    /// scale, so it is not visible.
    /// </summary>
    void _CreateProductionGood(List<XItem> goods, bool regenerate = false)
    {
        if (!CPlayerHelper.GameIsLoadad()) return;

        var castleSlots = ItemObj.GetComponentsInChildren<CastleObjectSlot>().ToList();
        int count = LocalObjects.Count();
        foreach (var good in goods)
        {
            var prefabStr = good.ResourceFullPath();
            var prefab = Resources.Load<GameObject>(prefabStr);
            var obj = Instantiate(prefab);
            obj.name = good.Type.ToString();
            var pg = obj.GetComponent<ProductionGood>();
            pg.SetData(good);
            obj.SetActive(false);
            LocalObjects.AddOrUpdate(good, obj);
            count = LocalObjects.Count() > 0 ? LocalObjects.Count() - 1: 0;

            if (castleSlots.Count - 1 < count)
            {
                count = 0;
                obj.transform.localScale = Vector3.zero;
            }
            else if (LocalObjects.Count() == castleSlots.Count)
            {
                count = castleSlots.Count - 1;
            }
            
            obj.transform.SetParent(castleSlots[count].transform);
            obj.transform.position = Vector3.zero;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = castleSlots[count].transform.localRotation;
            obj.transform.rotation = castleSlots[count].transform.rotation;
            var decleration = GameScenario.GetObjectDecleration(Type, Team);
            // Sets the declaration to the current Level before CreateSlots, and repeats this for
            // every good created.
            decleration.Level = Level;
            decleration.CreateSlots();
            // The non-short-circuit | evaluates both operands and gives the same result as ||. A
            // regenerated good is always shown; otherwise HideObjectOnPut keeps it hidden.
            if (!Process.HideObjectOnPut|regenerate)
            {
                obj.SetActive(true);
            }
            ItemObj?.OnItemPut?.Invoke(pg);
            if (goods?.Count >0)
            {if (goods?.Find(x => x.CurrentState == ProductionGoodState.Broken) != null)
            {
                ItemObj?.PlayBreakingSFX();
            }
            }
            var outline = pg.Outline;
            if (outline != null)
            {
                outline.enabled = ItemObj is Mold;
            }
        }
    }

    /// <summary>
    /// Removes and recreates the same goods so their visuals reflect the new state. Regenerate is
    /// false, so HideObjectOnPut applies again.
    /// </summary>
    [ClientRpc]
    public void UpdateProductionObject(List<XItem> goods)
    {
        _RemoveProductionGood(goods);
        _CreateProductionGood(goods);
    }

    [ClientRpc]
    public void CreateChild(bool boughtNew)
    {
        // A bought-new object skips the final Init call on the child model.
        StartCoroutine(CreateChildRoutine(boughtNew));
    }

    /// <summary>
    /// Builds the model for one client only.
    /// </summary>
    [TargetRpc]
    public void CreateChildForPlayer(NetworkConnectionToClient cnn)
    {
        StartCoroutine(CreateChildRoutine());
    }

    /// <summary>
    /// Destroys the old model, its slot objects and any progress bar, then loads the prefab for the
    /// declaration at the current Level. Destroy is deferred, so the slots under the old model are
    /// still found and destroyed explicitly.
    /// </summary>
    IEnumerator CreateChildRoutine(bool boughtNew = false)
    {
        if (ItemObj != null)
        {
            Destroy(ItemObj.gameObject);
        }
        var castleSlots = GetComponentsInChildren<CastleObjectSlot>().ToList();
        for (int i = 0; i < castleSlots.Count; i++)
        {
            Destroy(castleSlots[i].gameObject);
        }

        if (ProgressionSlider != null)
        {
            DestroySlider();
        }

        var decleration = GameScenario.GetObjectDecleration(Type, Team);
        decleration.Level = Level;
        var prefabStr = decleration.ResourceFullPath();
        var prefab = Resources.Load<GameObject>(prefabStr);
        var obj = Instantiate(prefab, transform);
        ItemObj = obj.gameObject.GetComponent<Item>();
        if (IsUpgradeable)
        {
            ItemObj.CreatePanel();
        }

        obj.transform.localPosition = Vector3.zero;
        // Above level 0, the slots and upgrade visuals are refreshed and every stored good is
        // recreated with regenerate set, so they are shown immediately. At level 0 no goods are
        // recreated here.
        if (Level > 0)
        {
            ItemObj.UpdateSlots();
            ItemObj.Upgrade();
            LocalObjects.Clear();
            _CreateProductionGood(StoredObjects.Values.ToList(), true);
        }   

        var team = CTeamHelper.GetTeamCastle(Team);
        if (!boughtNew)
        {
            ItemObj?.Init(team);
        }

        // From here on, changes to Level rebuild the model through HandleLevel.
        ObjectCreated = true;
        yield return null;
    }
    #endregion
}
