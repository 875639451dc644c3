using DG.Tweening;
using System;
using UnityEngine;
using Mirror;

/// <summary>
/// Handles action sent from the network and trigger the actual game action
/// </summary>
public class CastleManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake from a Castle on the same GameObject; VoteStarted reads its Team, so the
    /// handlers assume that component is present.
    /// </summary>
    private Castle _castle;

    /// <summary>
    /// Subscribe to the local events
    /// </summary>
    public void Init() {
        // Call once per instance: every call adds another set of subscriptions, and each handler
        // would then run once per registration.
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.PickItem, PickUpProductionObject);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.PutItem, PutProductionObject);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.StartMove, StartMove);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndMove, EndMove);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.StartInteract, StartInteract);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndInteract, EndInteract);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.MinionWear, MinionWear);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.MinionWrongWear, MinionWrongWear);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.StartRepair, StartRepair);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndRepair, EndRepair);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.StartClimb, StartClimb);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.StartProcess, StartProcess);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndProcess, EndProcess);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.CastleObjectUpgradeStart, CastleObjectUpdateStarted);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.CancelCastleObjectUpgrade, CancelCastleObjectUpgrade); 
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.CastleObjectUpgradeCompleted, CastleObjectUpdateCompleted);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.SellStarted, SellStarted);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.SellCompleted, SellCompleted);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.SellCanceled, SellCanceled);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.CastleObjectBought, CastleObjectBought);
        EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.ItemPassed, PassItem);
        EventManager.SubscribeLocal<SurrenderData>(LocalActionTypes.VoteStarted, VoteStarted);
        EventManager.SubscribeLocal<string>(LocalActionTypes.Dance, DanceStarted);
    }

    private void Awake() {
        _castle = GetComponent<Castle>(); 
    }

    private void VoteStarted(SurrenderData data) {
        // Votes from other teams are ignored, so each castle only shows the vote of its own team.
        if(data.Team == _castle.Team) {
            // The first event of a vote opens the panel; later events for the same vote only
            // refresh it.
            if(!UIManager.Instance.VoteIsActive) {
                UIManager.Instance.OpenSurrenderVote(data);
            }
            else {
                UIManager.Instance.UpdateSurrenderPanel(data);
            }
        }
    }

    /// <summary>
    /// Pass item from one player to other
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void PassItem(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        CharacterControl otherCharacter = CTeamHelper.GetCharacter(action.OtherPlayerID);
        // The receiver takes the item before the giver drops it. A missing receiver is skipped,
        // but the giver still loses the item.
        otherCharacter?.CH.PickUpProductionGoodFromOtherPlayer(action);
        if(character is null) return;
        character.CH.RemoveProductionGoodFromPlayer();
    }

    /// <summary>
    /// Triggers when a castle object is picked up
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void PickUpProductionObject(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.PickUpProductionObject(action);
    }

    /// <summary>
    /// Triggers when the player put the held object on the table
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void PutProductionObject(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.PutProductionObject(action);
    }

    /// <summary>
    /// Trigges when the player starts moving in the castle, used for animation
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void StartMove(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.StartMove(action);
    }

    /// <summary>
    /// Triggers when the player finishes moving in the castle
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void EndMove(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        if (character != null)
        {
            // The trade-completed event fires before the character's own EndMove handling, so
            // listeners see the trade first.
            ObjectTradeOrder orderTradeData = new ObjectTradeOrder(action.Co?.Type ?? XItemTypes.None, action.Team, action.PlayerId);
            EventManager.FireLocal<ObjectTradeOrder>(LocalActionTypes.CastleObjectTradeCompleted, orderTradeData);
            // character is already known to be non-null here, so the null check in this call never
            // matters.
            character?.CH.EndMove(action);
        }    
    }

    /// <summary>
    /// Triggers when the player starts interacting with the castle
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void StartInteract(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.StartInteract(action);
    }

    /// <summary>
    /// Triggers when the player starts climib the barricade
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void StartClimb(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.StartClimb(action);
    }

    /// <summary>
    /// Triggers when the player finished interacting with the castle
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void EndInteract(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.EndInteract(action);
    }

    /// <summary>
    /// Triggers when the player equips the minion armor
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void MinionWear(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.MinionWear(action);
    }

    /// <summary>
    /// Triggers when player tries to wear the minion armor, but it's some problem. 
    /// The minion is deactivated.
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void MinionWrongWear(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.MinionWrongWear();
    }

    /// <summary>
    /// Triggers when the player starts repairing a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void StartRepair(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.StartRepair(action);
    }

    /// <summary>
    /// Triggers when the player finished repairing a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void EndRepair(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        character?.CH.EndRepair(action);
    }

    /// <summary>
    /// Triggers when the player starts processing a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void StartProcess(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        if (character != null)
        {
            // COHelper.Get is used without a null check, so an unknown AssetId throws on the next
            // line.
            CastleObject co = COHelper.Get(action.Co.AssetId);
            
            
            // Only processes that keep the object in hand put the character into its processing
            // state; the item itself is always processed.
            if(co.Process.KeepObjectInHand) {
                character?.ProcessStart(co);
            }

            co.ItemObj.Process();
        }
    }

    /// <summary>
    /// Triggers when the player finished processing a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void EndProcess(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);

        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            // ProcessEnd is called even when ProcessStart was skipped because KeepObjectInHand was
            // false.
            character?.ProcessEnd(co);                 
            co.ItemObj.EndProcess();
        }
    }

    /// <summary>
    /// Triggers when the player finished selling a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void CastleObjectSold(PlayerAction action) {
        // No subscription in Init points at this handler; SellCompleted calls OnItemSold directly.
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);

        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            co.ItemObj.OnItemSold();
        }
    }

    /// <summary>
    /// Triggers when the player starts upgrading the castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void CastleObjectUpdateStarted(PlayerAction action) { 
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);

        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            co.ItemObj.ShowUpgradeUI();
        }
    }

    /// <summary>
    /// Triggers when the player cannot upgrade the CO
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void CancelCastleObjectUpgrade(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        
        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            // Clearing Busy gives control back to the character before the upgrade UI is hidden.
            character.Busy = false;
            co.ItemObj.HideUpgradeUI();
        }
    }

    /// <summary>
    /// Triggers when the player finished upgrading a castle object
    /// </summary>
    ///  <param name="action">The action parameter form the event</param>
    private void CastleObjectUpdateCompleted(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        
        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            character.Busy = false;
            co.ItemObj.HideUpgradeUI();
        }
    }

    /// <summary>
    /// Trigger when the player starts selling a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void SellStarted(PlayerAction action) { 
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        
        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            co.ItemObj.ShowSellUI();
        }
    }

    /// <summary>
    /// Triggers when the player starts dancing
    /// </summary>
    /// <param name="playerId">The player id</param>
    private void DanceStarted(string playerId) {
        CharacterControl character = CTeamHelper.GetCharacter(playerId);
        if(character != null) {
            character.CharacterAnimator?.Dance();
        }
    }

    /// <summary>
    /// Triggers when the player completes selling a castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void SellCompleted(PlayerAction action) { 
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        
        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);          
            // The item is marked sold before the trade-completed event fires, so listeners see it
            // already sold.
            co.ItemObj.OnItemSold();
            co.ItemObj.PlaySellSFX();
            ObjectTradeOrder orderTradeData = new ObjectTradeOrder(action.Co.Type, action.Team, action.PlayerId, action.Co.AssetId);
            EventManager.FireLocal<ObjectTradeOrder>(LocalActionTypes.CastleObjectTradeCompleted, orderTradeData);
            // Tutorial games also get a Sell interaction so the tutorial can advance.
            if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
            {
                EventManager.FireLocal<TutorialAction>(InteractionType.Sell,TutorialAction.Create(InteractionType.Sell,action.Co.AssetId));
            }
            // Busy is cleared only after every sell event has fired.
            character.Busy = false;
        }
        // The persistent panel is removed even when the character lookup fails, so the UI for a
        // sold object does not stay open. action.Co may be null here, unlike above.
        var co1 = COHelper.Get(action.Co?.AssetId);
        if (co1 != null)
        {
            UIManager.Instance.DestroyPersistentPanel(co1);
        }
        }

    /// <summary>
    /// Triggers when player cancels selling an castle object
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void SellCanceled(PlayerAction action) { 
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);
        
        if(character != null) {
            CastleObject co = COHelper.Get(action.Co.AssetId);
            character.Busy = false;
            co.ItemObj.HideSellUI();
        }
    }

    /// <summary>
    /// Triggers when an object is bough from trade manager
    /// </summary>
    /// <param name="action">The action parameter form the event</param>
    private void CastleObjectBought(PlayerAction action) {
        CharacterControl character = CTeamHelper.GetCharacter(action.PlayerId);

        if(character != null) {
            // Unlike the sell path, this order carries no AssetId.
            ObjectTradeOrder orderTradeData = new ObjectTradeOrder(action.Co.Type, action.Team, action.PlayerId);
            EventManager.FireLocal<ObjectTradeOrder>(LocalActionTypes.CastleObjectTradeCompleted, orderTradeData);
            CastleObject co = COHelper.Get(action.Co.AssetId);
            // The object is tied to the buyer's team castle, not to this manager's castle.
            var castle = CTeamHelper.GetTeamCastle(character.Player.Team);
            co.ItemObj.MakeTemp(castle);
            co.ItemObj.PlayBuySFX();  
            // The character starts carrying the bought object right away, through the CastleObject
            // overload of StartMove.
            character.CH.StartMove(co);

        }
    }   
}
