/*
 * Runs a step-by-step tutorial from the ordered list in Missions.TutorialOrder, with CurrentStep
 * as the index and CurrentTutorialStep as the loaded step. GetTutorialData loads a step: it picks
 * the target castle object, moves that object to layer 6, may start a "before" hack, and shows an
 * instruction panel with an arrow. Local events reach CheckTutorial and the other handlers; a
 * matching event calls the step's OnComplete, then SkipToNext advances to the next step or ends
 * the tutorial. A broken or burned output swaps in TrashTutorialStep, and a later put at the trash
 * sends the player back GoToPreviousStep steps. Other code asks the CheckLimitation methods
 * whether an action is allowed during the current step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JallaRia;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class TutorialHelper : Singleton<TutorialHelper>
  {
    public TutorialMissions        Missions;
    public TutorialActions         CurrentTutorialStep;
    /// <summary>
    /// Index into Missions.TutorialOrder; reaching its Count ends the tutorial.
    /// </summary>
    public int                     CurrentStep;
    /// <summary>
    /// The instruction panel shown for the current step; SkipToNext and GoBackPreviousStep act only
    /// while it is set.
    /// </summary>
    public GameObject              CurrentBox;
    public GameObject              CurrentArrow;
    public GameObject              CurrentButton;
    public GameObject              InstructionPanelPrefab;
    public GameObject              RedArrow;
    public GameObject              ButtonPrefab;
    public Transform               InstructionsPanel;
    public string                  PlayerId;
    public string                  BurnedItemKey;
    public string                  BrokenItemKey;
    [Header("Trash Tutorial")]
    public TutorialActions         TrashTutorialStep;
    public Player                  player;
    public PlayerType              playerType;
    /// <summary>
    /// Set by a Buy event for the step's object type; a later BuyPlace event then completes the
    /// step.
    /// </summary>
    private bool                   CheckBuyComplete;
    int                            _oldStep = -1;

    public void Start() {
      // Loading here replaces any prefabs assigned in the inspector.
      InstructionPanelPrefab = Resources.Load<GameObject>("Shared/Ui/InstructionPanel");
      RedArrow               = Resources.Load<GameObject>("Shared/Ui/Arrow");
      ButtonPrefab           = Resources.Load<GameObject>("Shared/Ui/ButtonImage");

      // Outside tutorial games the singleton reference is cleared and only this component is
      // destroyed, not its GameObject.
      if ( CPlayerHelper.Instance.Game.GameType != GameTypes.Tutorial ) {
        _instance = null;
        Destroy(this);
      }
    }

    [ContextMenu("Start Tutorial")]
    public void StartTutorial() {
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Pick, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Put, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Interact, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Sell, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Upgrade, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Repair, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Move, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Buy, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.BuyPlace, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.AssignSoldier, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.FireBallista, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.SendMinion, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.WearMinion, CheckTutorial);
      // A wrong wear arrives as a PlayerAction, so it goes to OnMinionWrongWear rather than
      // CheckTutorial.
      EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.MinionWrongWear, OnMinionWrongWear);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.OneShotInteract, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.Climb, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.MapMode, CheckTutorial);
      EventManager.SubscribeLocal<TutorialAction>(InteractionType.InfoPanel, CheckTutorial);
      // An approved siege weapon completes the current step whatever its action type.
      EventManager.SubscribeLocal<int>(LocalActionTypes.SiegeWeaponCreateApproved, SiegeWeaponCreated);
      // The arrow is removed when a move starts on the step's target object and is rebuilt when
      // the move ends.
      EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.StartMove, HideArrow);
      EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndMove, ReplaceArrow);
      EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndInteract, CheckForgeOutput);
      EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.PickItem, CheckPickOutput);

      // The method is invoked by name, so renaming GetTutorialData breaks this call without any
      // compile error. The first step loads two seconds later, after player has been set below.
      Invoke("GetTutorialData", 2);
      player = CTeamHelper.GetCharacter(CPlayerHelper.Instance.Player.PlayerServerObject.PlayerId).Player;
      player.gameObject.layer = SettingsHelper.Instance.PlayerRoleLayers.Last().ToLayer();
    }

    private void Update() {
      // Any non-zero input direction completes a MoveCharacter step.
      if (CPlayerHelper.Instance.Game.GameType == GameTypes.Tutorial && CurrentTutorialStep.ActionType == InteractionType.MoveCharacter &&
          JallaRia.Utils.GetInputDirection() != Vector3.zero) {
        CheckMovement(0);
      }

      // Keeps the arrow on the subject's screen centre every frame. GetSubject also rewrites
      // CastleObjectId on each call for castle-object subjects.
      if (CurrentArrow != null && CurrentTutorialStep != null) {
        Transform subject = GetSubject(CurrentTutorialStep.SubjectType);
        if (subject != null) {
          Vector2 arrowPos = subject.transform.gameObject.GetWorldPositionForUIObject(UIPosition.Center);
          CurrentArrow.transform.position = arrowPos;
        }
      }

      _oldStep = CurrentStep;
    }

    private void OpenNextStep() {
      // The "after" hack starts before the index moves on. It runs as a coroutine with a one
      // second delay, so the next step loads first.
      if (CurrentTutorialStep.HackType != TutorialActions.HackAction.None && CurrentTutorialStep.HackOrder == TutorialActions.HackOrders.After) {
        StartCoroutine(DoHack(CurrentTutorialStep));
      }

      CurrentStep++;
      // With 10 steps, completing index 9 makes CurrentStep 10, and the tutorial ends.
      if (CurrentStep < Missions.TutorialOrder.Count) {
        GetTutorialData();
      } else {
        EndTutorial();
      }
    }

    private void BackPreviousStep() {
      // While the trash step is active, GoToPreviousStep holds the count copied from the failed
      // step. For example, a failure at index 7 with a count of 2 returns to index 5, and a result
      // below 0 is clamped to 0.
      CurrentStep -= CurrentTutorialStep.GoToPreviousStep;
      if (CurrentStep < 0) {
        CurrentStep = 0;
      }

      GetTutorialData();
    }

    /// <summary>
    /// Returns whether a request may go ahead during the current step. The checks run in order and
    /// the first match wins; anything that matches none of them is refused.
    /// </summary>
    public bool CheckLimitation(RequestType type, Player player, CastleObject obj) {
      InteractionType interactionType = GetInteractionType(type);

      // Picking up and putting down are never restricted.
      if (type == RequestType.Pick || type == RequestType.Put) {
        return true;
      }

      // A wear request passes when the held good has the step item's type and state.
      // GetInteractionType has already turned it into WrongWearMinion when the step expects a
      // wrong wear.
      if (CurrentTutorialStep.ActionType == interactionType && player.HeldGood != null) {
        if (CurrentTutorialStep.ActionType == InteractionType.WearMinion &&
            player.HeldGood.Type           == CurrentTutorialStep.Item.Type &&
            player.HeldGood.CurrentState   == CurrentTutorialStep.Item.State) {
          return true;
        }

        if (CurrentTutorialStep.ActionType == InteractionType.WrongWearMinion &&
            player.HeldGood.Type           == CurrentTutorialStep.Item.Type &&
            player.HeldGood.CurrentState   == CurrentTutorialStep.Item.State) {
          return true;
        }
      }

      // Request types that GetInteractionType does not map (it returns None) are allowed.
      if (interactionType == InteractionType.None) {
        return true;
      }

      // Buying is refused outside a Buy step when the object's type differs from the step's object
      // type.
      if (interactionType == InteractionType.Buy && CurrentTutorialStep.ActionType != InteractionType.Buy && CurrentTutorialStep.CastleObjectType != obj.Type) {
        return false;
      }

      if (interactionType == InteractionType.Interact) {
        // On an Anvil step, interacting is refused while the active object's first stored good is
        // Unready.
        if (CurrentTutorialStep.CastleObjectType == XItemTypes.Anvil) {
          CastleObject ao = OH.ActiveCastleObject();
          if (ao != null) {
            KeyValuePair<string, XItem> item = ao.StoredObjects.FirstOrDefault();
            if (item.Value != null && item.Value.CurrentState == ProductionGoodState.Unready) return false;
          }
        }

        // Interacting with anything but the dispose lever is allowed, and so is interacting when
        // there is no active object. The lever is allowed only on a step that targets it.
        if (OH.ActiveCastleObject()?.Type != XItemTypes.DisposeLever) {
          return true;
        }

        if (OH.ActiveCastleObject().Type == XItemTypes.DisposeLever && CurrentTutorialStep.CastleObjectType == XItemTypes.DisposeLever) {
          return true;
        }

        if (OH.ActiveCastleObject().Type == XItemTypes.Ballista && CurrentTutorialStep.CastleObjectType == XItemTypes.Ballista) {
          return false;
        }
      }

      if (interactionType == InteractionType.EndInteract) {
        // Leaving the ballista is refused during FireBallista and MapMode steps that target it,
        // which keeps the player there until the step completes. Every other end of interaction is
        // allowed.
        if (OH.ActiveCastleObject()?.Type == XItemTypes.Ballista && CurrentTutorialStep.CastleObjectType == XItemTypes.Ballista) {
          if (CurrentTutorialStep.ActionType == InteractionType.FireBallista || CurrentTutorialStep.ActionType == InteractionType.MapMode) {
            return false;
          }
        }

        return true;
      }

      // The remaining requests must match the step's action. They pass on an Anvil step whose
      // active good is not Ready, or when the object is the step's target.
      if (CurrentTutorialStep.ActionType == interactionType) {
        if (CurrentTutorialStep.CastleObjectType == XItemTypes.Anvil && OH.ActiveCastleObject().CurrentGood.CurrentState != ProductionGoodState.Ready) {
          return true;
        }

        if (obj != null && CurrentTutorialStep.CastleObjectId == obj.AssetId) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Only the step's unit type may be assigned, and only during an AssignSoldier step.
    /// </summary>
    public bool CheckLimitation(UnitTypes type) {
      if (CurrentTutorialStep.ActionType == InteractionType.AssignSoldier && CurrentTutorialStep.UnitType == type) {
        return true;
      }

      return false;
    }

    public bool CheckLimitationForBuy(XItemTypes type) {
      if (CurrentTutorialStep.ActionType == InteractionType.Buy && CurrentTutorialStep.CastleObjectType == type) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// During wear steps only the item type is compared; the request type, player and item state
    /// are not considered.
    /// </summary>
    public bool CheckLimitationForPO(RequestType type, Player player, XItem item) {
      if (CurrentTutorialStep.ActionType == InteractionType.WearMinion || CurrentTutorialStep.ActionType == InteractionType.WrongWearMinion) {
        if (CurrentTutorialStep.Item.Type == item.Type) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Sets the character's Busy flag to isActive. When locking with an action, it first forces the
    /// player to end the interaction with that action's object.
    /// </summary>
    void TogglePlayerLock(bool isActive, TutorialActions action = null) {
      CharacterControl character = CTeamHelper.GetCharacter(CPlayerHelper.Instance.Player.PlayerServerObject.PlayerId);
      Player           player    = character.Player;

      if (isActive && action != null) {
        player.ForceEndInteract(action.CastleObjectId, player.Team);
      }

      character.Busy = isActive;
    }

    /// <summary>
    /// Runs the step's scripted world change one second after the step opens or closes.
    /// </summary>
    IEnumerator DoHack(TutorialActions action) {
      yield return new WaitForSeconds(1f);

      switch (action.HackType) {
        case TutorialActions.HackAction.UninteractPlayer: {
          TogglePlayerLock(false, CurrentTutorialStep);
          break;
        }
        case TutorialActions.HackAction.SwitchMapMode: {
          FindObjectOfType<CameraControl>().SwitchMapMode();
          break;
        }
        case TutorialActions.HackAction.DamageWalls: {
          var castle = CTeamHelper.GetTeamCastle(player.Team);
          // One wall-break phase (5% of MaxHealth) breaks a wall to repair.
          castle.TakeDamage(castle.MaxHealth * 0.05f, false);
          break;
        }
        case TutorialActions.HackAction.BreakItem: {
          var co   = COHelper.Get(action.CastleObjectId);
          var good = co.StoredObjects.FirstOrDefault().Value;
          // The first stored good of the step's object becomes Broken and keeps its level.
          good.UpdateState(ProductionGoodState.Broken, co, good.Level);
          break;
        }

        case TutorialActions.HackAction.SendEnemyMinion: {
          // The enemy sends a fully equipped infantry, as the CPU team does.
          int enemy = 1 - player.Team;
          Singleton<UnitManager>.Instance.AssignType(UnitTypes.Infantry, enemy, TeamHelper.GetCastle(enemy).Waypoints);
          // The minion just assigned is taken from the enemy castle's Wear waypoint, and each
          // required equipment is worn at level 0.
          var unit = TeamHelper.GetCastle(enemy).Waypoints.FirstOrDefault(x => x.Type == WaypointType.Wear).Unit.GetComponent<Unit>();
          foreach (var type in Singleton<GameScenario>.Instance.Game.Infantry.RequiredEquipments) {
            unit.Helper.Wear(type, 0, null);
          }
          break;
        }
      }
    }

    /// <summary>
    /// Maps a request onto the step action type it is compared with. Types without a case here,
    /// such as Pick and Put, give None.
    /// </summary>
    InteractionType GetInteractionType(RequestType type) {
      var interactionType = InteractionType.None;
      switch (type) {
        case RequestType.Interact: {
          interactionType = InteractionType.Interact;
          break;
        }
        case RequestType.Climb: {
          interactionType = InteractionType.Climb;
          break;
        }
        case RequestType.Sell: {
          interactionType = InteractionType.Sell;
          break;
        }
        case RequestType.Buy: {
          interactionType = InteractionType.Buy;
          break;
        }
        case RequestType.Upgrade: {
          interactionType = InteractionType.Upgrade;
          break;
        }
        case RequestType.WearMinion: {
          interactionType = CurrentTutorialStep.ActionType == InteractionType.WrongWearMinion ? InteractionType.WrongWearMinion : InteractionType.WearMinion;
          break;
        }
        case RequestType.EndInteract: {
          interactionType = InteractionType.EndInteract;
          break;
        }
      }

      return interactionType;
    }

    void GetTutorialData() {
      // The step object is shared with Missions, so the CastleObjectId values written below stay
      // on it.
      CurrentTutorialStep = Missions.TutorialOrder[CurrentStep];

      var castleObjects = FindObjectsOfType<CastleObject>().ToList();

      if (CurrentTutorialStep.SubjectType == TutorialActions.TutorialSubject.CastleObject) {
        // Chooses the target object. With CheckSpecificItem set, it is the player's object of that
        // type holding the step item's type. For repair-hammer steps, a Put uses an empty bench
        // and other actions use a bench that stores something. Repair steps use the wall flagged
        // ForTutorial, and all other steps use the player's object of the step type.
        if (CurrentTutorialStep.CheckSpecificItem) {
          CurrentTutorialStep.CastleObjectId = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType, CurrentTutorialStep.Item.Type).AssetId;
        }
        else {
          if (CurrentTutorialStep.Item.Type == XItemTypes.RepairHammer && CurrentTutorialStep.ActionType != InteractionType.Repair) {
            if (CurrentTutorialStep.ActionType == InteractionType.Put) {
              CurrentTutorialStep.CastleObjectId = FindObjectsOfType<CastleObject>()
                                                  .Where(x => x.StoredObjects.Count == 0 && x.Type == XItemTypes.EmptyBench)
                                                  .FirstOrDefault()
                                                 .AssetId;
            }
            else {
              CurrentTutorialStep.CastleObjectId = FindObjectsOfType<CastleObject>()
                                                  .Where(x => x.StoredObjects.Count > 0 && x.Type == XItemTypes.EmptyBench)
                                                  .FirstOrDefault()
                                                 .AssetId;
            }
          }
          else if (CurrentTutorialStep.ActionType == InteractionType.Repair) {
            CurrentTutorialStep.CastleObjectId = FindObjectsOfType<CastleWall>()
                                                .Where(x => x.ForTutorial)
                                                .FirstOrDefault()
                                               .AssetId;
          }
          else {
            CurrentTutorialStep.CastleObjectId = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType).AssetId;
          }
        }

        // Only the target's item object goes on layer 6; every other castle object is reset to
        // layer 0.
        foreach (var co in castleObjects) {
          if (co.AssetId == CurrentTutorialStep.CastleObjectId) {
            co.ItemObj.gameObject.layer = 6;
          }
          else {
            co.ItemObj.gameObject.layer = 0;
          }
        }
      }
      else {
        // Steps without a castle-object subject reset every castle object to layer 0.
        foreach (var co in castleObjects) {
          co.ItemObj.gameObject.layer = 0;
        }
      }


      // A Pick step is skipped when the player already holds a matching item. OpenNextStep loads
      // the following step, and the return stops a panel being created for the skipped one.
      if (CurrentTutorialStep.ActionType == InteractionType.Pick && player.HeldGood != null && player.HeldGood.Type == CurrentTutorialStep.Item.Type &&
          player.HeldGood.CurrentState == CurrentTutorialStep.Item.State) {
        OpenNextStep();
        return;
      }

      // "Before" hacks run one second after the step loads, via DoHack's delay.
      if (CurrentTutorialStep.HackType != TutorialActions.HackAction.None && CurrentTutorialStep.HackOrder == TutorialActions.HackOrders.Before) {
        StartCoroutine(DoHack(CurrentTutorialStep));
      }

      CreateInstructionBox();
    }

    void ToggleCastleObjectLayers() {
    }

    void EndTutorial() {
      // Disconnects from the server, destroys every object tagged "Scripts", and then returns to
      // the splash scene.
      NetworkClient.Disconnect();
      foreach (var obj in GameObject.FindGameObjectsWithTag("Scripts").ToList()) {
        Destroy(obj);
      }

      SceneManager.LoadScene("SplashScene");
    }

    [ContextMenu("Skip tutorial")]
    void SkipToNext(bool isSuccessful = true, bool isBroken = false) {
      CloseArrow();

      if (CurrentBox != null) {
        // The old panel is kept in a local because OpenNextStep and CreateTrashInstructionBox
        // replace CurrentBox.
        GameObject destroyedBox = CurrentBox;
        if (isSuccessful) {
          OpenNextStep();
        }
        else {
          int   prevStepCount = CurrentTutorialStep.GoToPreviousStep;
          // The trash step is one shared object, so its ContentText and GoToPreviousStep are
          // overwritten on each failure. CurrentStep stays where it was.
          CurrentTutorialStep = TrashTutorialStep;
          if (isBroken) {
            CurrentTutorialStep.ContentText = BrokenItemKey;
          }
          else {
            CurrentTutorialStep.ContentText = BurnedItemKey;
          }

          // Carries the failed step's rewind count so that the later put at the trash goes back
          // the right number of steps.
          CurrentTutorialStep.GoToPreviousStep = prevStepCount;
          SetTrash();
          CreateTrashInstructionBox();
        }

        // The panel shrinks to zero over half a second and is destroyed at the end. SetLink kills
        // the tween if the panel is destroyed first.
        destroyedBox.transform.DOScale(0, 0.5f).SetEase(Ease.InSine).SetLink(destroyedBox, LinkBehaviour.KillOnDestroy).OnComplete(() => {
          Destroy(destroyedBox);
        });
      }

      DestroyButtonImage();
    }

    /// <summary>
    /// Aims the trash step at the player's object of the trash step's type. Anvil and Oven item
    /// objects are also put on layer 6 in both branches, alongside the target.
    /// </summary>
    void SetTrash() {
      CurrentTutorialStep.CastleObjectId = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType).AssetId;
      var castleObjects = FindObjectsOfType<CastleObject>().ToList();

      if (CurrentTutorialStep.SubjectType == TutorialActions.TutorialSubject.CastleObject) {
        CurrentTutorialStep.CastleObjectId = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType).AssetId;
        foreach (var co in castleObjects) {
          if (co.AssetId == CurrentTutorialStep.CastleObjectId) {
            co.ItemObj.gameObject.layer = 6;
          }
          else {
            co.ItemObj.gameObject.layer = 0;
          }

          if (co.Type == XItemTypes.Anvil || co.Type == XItemTypes.Oven) {
            co.ItemObj.gameObject.layer = 6;
          }
        }
      }
      else {
        foreach (var co in castleObjects) {
          if (co.Type == XItemTypes.Anvil || co.Type == XItemTypes.Oven) {
            co.ItemObj.gameObject.layer = 6;
          }
          else {
            co.ItemObj.gameObject.layer = 0;
          }
        }
      }
    }

    [ContextMenu("Go previous")]
    void GoBackPreviousStep() {
      CloseArrow();

      if (CurrentBox != null) {
        GameObject destroyedBox = CurrentBox;
        BackPreviousStep();
        destroyedBox.transform.DOScale(0, 0.5f).SetEase(Ease.InSine).SetLink(destroyedBox, LinkBehaviour.KillOnDestroy).OnComplete(() => {
          Destroy(destroyedBox);
        });
      }

      DestroyButtonImage();
    }

    void DestroyButtonImage() {
      if (CurrentButton != null) {
        Destroy(CurrentButton);
      }
    }

    public void CloseArrow() {
      if (CurrentArrow != null) {
        // The arrow's DOTween animation is killed before its object is destroyed.
        CurrentArrow.GetComponentInChildren<DOTweenAnimation>().DOKill();
        Destroy(CurrentArrow);
      }
    }

    /// <summary>
    /// Returns the transform of the current step's subject. For castle objects it also writes that
    /// object's AssetId into CastleObjectId, so each call refreshes the target id. The Trash case
    /// leaves the id untouched.
    /// </summary>
    Transform GetSubject(TutorialActions.TutorialSubject sbjType) {
      Transform subject = null;
      switch (sbjType) {
        case TutorialActions.TutorialSubject.CastleObject: {
          if (CurrentTutorialStep.CheckSpecificItem) {
            subject = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType, CurrentTutorialStep.Item.Type).transform;
            CurrentTutorialStep.CastleObjectId = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType, CurrentTutorialStep.Item.Type).AssetId;
          }
          else {
            // A repair-hammer Pick uses a bench that stores something, which is the same choice
            // GetTutorialData makes for non-Put hammer steps.
            if (CurrentTutorialStep.ActionType == InteractionType.Pick && CurrentTutorialStep.Item.Type == XItemTypes.RepairHammer) {
              subject = FindObjectsOfType<CastleObject>()
                       .Where(x => x.StoredObjects.Count > 0 && x.Type == XItemTypes.EmptyBench)
                       .FirstOrDefault()
                       .transform;

              CurrentTutorialStep.CastleObjectId = FindObjectsOfType<CastleObject>()
                                                  .Where(x => x.StoredObjects.Count > 0 && x.Type == XItemTypes.EmptyBench)
                                                  .FirstOrDefault()
                                                 .AssetId;
            }
            else if (CurrentTutorialStep.ActionType == InteractionType.Repair) {
              subject = FindObjectsOfType<CastleWall>()
                       .Where(x => x.ForTutorial)
                       .FirstOrDefault()
                       .transform;

              CurrentTutorialStep.CastleObjectId = FindObjectsOfType<CastleWall>()
                                                  .Where(x => x.ForTutorial)
                                                  .FirstOrDefault()
                                                 .AssetId;
            }
            else {
              subject = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType).transform;
              CurrentTutorialStep.CastleObjectId = CTeamHelper.GetCastleObject(Teams.PLAYER, CurrentTutorialStep.CastleObjectType).AssetId;
            }
          }

          break;
        }
        case TutorialActions.TutorialSubject.Character: {
          subject = CTeamHelper.GetCharacter(CPlayerHelper.Instance.Player.PlayerServerObject.PlayerId).Player.transform;
          break;
        }
        case TutorialActions.TutorialSubject.Minion: {
          subject = CTeamHelper.GetFirstMinion().transform;
          break;
        }
        case TutorialActions.TutorialSubject.Wall: {
          subject = CTeamHelper.GetCastleWall().transform;
          break;
        }
        case TutorialActions.TutorialSubject.Trash: {
          subject = CTeamHelper.GetCastleObject(Teams.PLAYER, XItemTypes.Trash).transform;
          break;
        }
      }

      return subject;
    }

    void CreateInstructionBox() {
      CurrentBox = Instantiate(InstructionPanelPrefab, InstructionsPanel);
      // The panel receives the step, the total step count and the current index.
      CurrentBox.GetComponent<InstructionPanel>().Init(CurrentTutorialStep, Missions.TutorialOrder.Count, CurrentStep);
      var subject = GetSubject(CurrentTutorialStep.SubjectType);

      // Steps of the InformaticNonShown or Buy type, and steps with no subject, get no arrow.
      if (CurrentTutorialStep.ActionType != InteractionType.InformaticNonShown && CurrentTutorialStep.ActionType != InteractionType.Buy &&
          CurrentTutorialStep.SubjectType != TutorialActions.TutorialSubject.None) {
        UpdateBoxPosition(subject);
        StartCoroutine(CreateArrow(subject));
      }

      // Informatic steps complete on their own after six seconds. EndStep is invoked by name.
      if (CurrentTutorialStep.ActionType == InteractionType.Informatic || CurrentTutorialStep.ActionType == InteractionType.InformaticNonShown) {
        Invoke("EndStep", 6);
      }
    }

    void CreateTrashInstructionBox() {
      CurrentBox = Instantiate(InstructionPanelPrefab, InstructionsPanel);
      // The trash panel is given 0 as both the step count and the index, and it always points at
      // the player's trash object.
      CurrentBox.GetComponent<InstructionPanel>().Init(TrashTutorialStep, 0, 0);
      var subject = GetSubject(TutorialActions.TutorialSubject.Trash);
      UpdateBoxPosition(subject);
      StartCoroutine(CreateArrow(subject));
    }

    /// <summary>
    /// CreateArrow places an arrow only when none exists, so this adds nothing while an arrow is
    /// already shown.
    /// </summary>
    public void UpdatePositions() {
      UpdateBoxPosition(GetSubject(CurrentTutorialStep.SubjectType));
      StartCoroutine(CreateArrow(GetSubject(CurrentTutorialStep.SubjectType)));
    }

    void UpdateBoxPosition(Transform subject) {
    }

    void ReplaceArrow(PlayerAction action) {
      // Only a move of the step's own target object brings the arrow back.
      if (CurrentTutorialStep.SubjectType == TutorialActions.TutorialSubject.CastleObject && CurrentTutorialStep.CastleObjectId == action.Co.AssetId) {
        StartCoroutine(CreateArrow(GetSubject(CurrentTutorialStep.SubjectType)));
      }
    }

    void HideArrow(PlayerAction action) {
      if (CurrentTutorialStep.SubjectType == TutorialActions.TutorialSubject.CastleObject
                                                                                         && CurrentTutorialStep.CastleObjectId == action.Co.AssetId
                                                                                         && CurrentArrow                       != null) {
        CurrentArrow.GetComponentInChildren<DOTweenAnimation>().DOKill();
        Destroy(CurrentArrow);
      }
    }

    /// <summary>
    /// After a 0.2 second wait this places at most one arrow; it does nothing if an arrow already
    /// exists or the step has no subject.
    /// </summary>
    IEnumerator CreateArrow(Transform subject) {
      if (CurrentTutorialStep.SubjectType != TutorialActions.TutorialSubject.None) {
        yield return new WaitForSeconds(.2f);
        if (CurrentArrow == null) {
          CurrentArrow = Instantiate(RedArrow, SettingsHelper.Instance.PersistentPanel);
          var arrowPos = subject.transform.gameObject.GetWorldPositionForUIObject(UIPosition.Center);
          // The step's offset is scaled to the screen for this arrow only, so a new arrow for the
          // same step scales it afresh.
          var arrowOffset = CurrentTutorialStep.ArrowOffset;
          // An offset of (100, 50) on a 1280 by 720 display becomes about (66.7, 33.3).
          arrowOffset.x *= Screen.currentResolution.width / 1920f;
          arrowOffset.y *= Screen.currentResolution.height / 1080f;
          CurrentArrow.transform.position   =  arrowPos + arrowOffset;
        }
      }
    }

    /// <summary>
    /// Completes the current step when an event matches it. Events for any other action type are
    /// ignored, except BuyPlace during a Buy step.
    /// </summary>
    void CheckTutorial(TutorialAction action) {
      bool checkBuyAlso = false;
      if (CurrentTutorialStep.ActionType == InteractionType.Buy && action.It == InteractionType.BuyPlace) {
        checkBuyAlso = true;
      }

      if (CurrentTutorialStep.ActionType != action.It &&
          !checkBuyAlso)
        return;
      switch (CurrentTutorialStep.ActionType) {
        case InteractionType.Pick: {
          // A pick counts only from the step's target object, and only with the step item's type
          // and state.
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType && action.Po.Type == CurrentTutorialStep.Item.Type &&
              action.Po.CurrentState == CurrentTutorialStep.Item.State &&
              action.Co.AssetId      == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }
          break;
        }
        case InteractionType.Put: {
          // During the trash step, any put there rewinds, whatever the item.
          if (CurrentTutorialStep.CastleObjectType == XItemTypes.Trash) {
            GoBackPreviousStep();
            return;
          }

          if (action.Co.Type == CurrentTutorialStep.CastleObjectType && action.Po.Type == CurrentTutorialStep.Item.Type &&
              action.Po.CurrentState == CurrentTutorialStep.Item.State &&
              action.Co.AssetId      == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.Repair: {
          // Repair, FireBallista, MapMode and InfoPanel steps complete on any event of their type.
          CurrentTutorialStep.OnComplete?.Invoke();
          SkipToNext();
          break;
        }
        case InteractionType.Sell: {
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType && action.Co.AssetId == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.AssignSoldier: {
          // The unit type must match; no castle object is checked.
          if (action.UnitType == CurrentTutorialStep.UnitType) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.Buy: {
          // A Buy step needs two events: first a Buy of the right object type sets
          // CheckBuyComplete, then a BuyPlace completes the step.
          if (action.It == InteractionType.BuyPlace) {
            if (CheckBuyComplete) {
              CurrentTutorialStep.OnComplete?.Invoke();
              SkipToNext();
            }
          }
          else if (action.Co.Type == CurrentTutorialStep.CastleObjectType) {
            CheckBuyComplete = true;
          }

          break;
        }
        case InteractionType.BuyPlace: {
          // A BuyPlace step needs the right object type, and also a CheckBuyComplete flag already
          // set by an earlier Buy event.
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType && CheckBuyComplete) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.FireBallista: {
          CurrentTutorialStep.OnComplete?.Invoke();
          SkipToNext();
          break;
        }
        case InteractionType.Interact: {
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType
           && action.Co.AssetId == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.Climb: {
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType
           && action.Co.AssetId == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.OneShotInteract: {
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType
           && action.Co.AssetId == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.Move: {
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType
           && action.Co.AssetId == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.SendMinion: {
          if (action.UnitType == CurrentTutorialStep.UnitType) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.Upgrade: {
          if (action.Co.Type == CurrentTutorialStep.CastleObjectType
           && action.Co.AssetId == CurrentTutorialStep.CastleObjectId) {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
          }

          break;
        }
        case InteractionType.MapMode: {
          CurrentTutorialStep.OnComplete?.Invoke();
          SkipToNext();
          break;
        }
        case InteractionType.InfoPanel: {
          CurrentTutorialStep.OnComplete?.Invoke();
          SkipToNext();
          break;
        }
      }
    }

    void CheckForgeOutput(PlayerAction action) {
      // When an interaction ends during a Forge step, the first local object's state decides the
      // outcome. Raw leaves the step open, Broken opens the trash step with the broken message,
      // and Unready or Ready completes the step.
      if (action.Co != null && action.Co.LocalObjects.Objects.Count>0 && CurrentTutorialStep.ActionType == InteractionType.Forge && CurrentTutorialStep.Item.Type == action.Co.LocalObjects.Objects.FirstOrDefault().Item.Type) {
        switch (action.Co.LocalObjects.Objects.FirstOrDefault().Item.CurrentState) {
          case ProductionGoodState.Raw:
            break;
          case ProductionGoodState.Broken: {
            SkipToNext(false, true);
            break;
          }
          case ProductionGoodState.Unready:
          case ProductionGoodState.Ready: {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
            break;
          }
        }
      }
    }

    /// <summary>
    /// When a pick is made from an Oven during a Pick step, a Broken good opens the trash step with
    /// the burned message, and Unready or Ready completes the step.
    /// </summary>
    void CheckPickOutput(PlayerAction action) {
      if (CurrentTutorialStep.ActionType == InteractionType.Pick && action.Co.Type == XItemTypes.Oven) {
        switch (action.Po.CurrentState) {
          case ProductionGoodState.Raw:
            break;
          case ProductionGoodState.Broken: {
            SkipToNext(false, false);
            break;
          }
          case ProductionGoodState.Unready:
          case ProductionGoodState.Ready: {
            CurrentTutorialStep.OnComplete?.Invoke();
            SkipToNext();
            break;
          }
        }
      }
    }

    void SiegeWeaponCreated(int team) {
      CurrentTutorialStep.OnComplete?.Invoke();
      SkipToNext();
    }

    /// <summary>
    /// Called from Update whenever there is movement input; only a MoveCharacter step completes.
    /// </summary>
    void CheckMovement(int team) {
      if (CurrentTutorialStep.ActionType == InteractionType.MoveCharacter) {
        CurrentTutorialStep.OnComplete?.Invoke();
        SkipToNext();
      }
    }

    /// <summary>
    /// Completes the step when the worn item's type and state both match the step item.
    /// </summary>
    public void OnMinionWear(XItem item) {
      if (item.Type == CurrentTutorialStep.Item.Type && item.CurrentState == CurrentTutorialStep.Item.State) {
        CurrentTutorialStep.OnComplete?.Invoke();
        SkipToNext();
      }
    }

    public void OnMinionWrongWear(PlayerAction action) {
      if (action.Po.Type == CurrentTutorialStep.Item.Type && action.Po.CurrentState == CurrentTutorialStep.Item.State) {
        CurrentTutorialStep.OnComplete?.Invoke();
        SkipToNext();
      }
    }

    /// <summary>
    /// Runs six seconds after an informatic panel opens and completes whichever step is current at
    /// that moment.
    /// </summary>
    void EndStep() {
      CurrentTutorialStep.OnComplete?.Invoke();
      SkipToNext();
    }
  }
