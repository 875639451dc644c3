/*
 * Decides whether a player's requested action is allowed, returning a GameResponse whose Success
 * starts true. Each failing rule sets Success to false with a message and returns at once, so only
 * the first failing rule is reported. One Check overload covers Slap and PassItem between two
 * players. The other covers actions on a castle object: shared gates run in a fixed order (Dance
 * shortcut, tutorial limit, stun, castle cooldown, declaration and control, existence checks),
 * followed by rules for each request type. Items are resolved through PGHelper, object rules come
 * from GameScenario declarations, and further methods check castle repair and per-team object
 * quotas.
 */
using Mirror;
using System.Linq;
using UnityEngine;

public class PgPermissionHelper : Singleton<PgPermissionHelper>
{
    /// <summary>
    /// Request types other than Slap and PassItem pass once the stun test is done. Both of those
    /// actions need the two players to be on the same team.
    /// </summary>
    public GameResponse Check(RequestType type, Player player, Player otherPlayer, string goodId)
    {
        GameResponse gr = new GameResponse();
        gr.Success = true;
        gr.RequestType = type;

        if (player.IsStunned)
        {
            gr.Success = false;
            gr.Message = "You are stunned!";
            return gr;
        }

        if (type == RequestType.Slap)
        {            
            // A hand counts as full when IsCarrying is set or HeldGood has a Type other than None.
            // A HeldGood of type None counts as empty, and the same test recurs below.
            if (player.IsCarrying || (player.HeldGood != null && player.HeldGood.Type != XItemTypes.None)) 
            {
                gr.Success = false;
                gr.Message = "Your hands are full";
                return gr;
            }
            if (otherPlayer.IsInteracting || otherPlayer.IsCarrying || (otherPlayer.HeldGood != null && otherPlayer.HeldGood.Type != XItemTypes.None))
            {
                gr.Success = false;
                gr.Message = "Other player's hands are full";
                return gr;
            }
            // The receiving player's state is checked before team membership, so a stunned rival
            // gets the stun message rather than the team one.
            if (otherPlayer.IsStunned)
            {
                gr.Success = false;
                gr.Message = "Other player is already stunned!";
                return gr;
            }
            if (otherPlayer.Team != player.Team)
            {
                gr.Success = false;
                gr.Message = "Slapping your rival is illegal!";
                return gr;
            }
                    
        }
        else if (type == RequestType.PassItem)
        {
            bool busy = false;

            // If the other player has no CharacterControl in its children, busy stays false and
            // only the other tests apply.
            var charControl = otherPlayer.GetComponentInChildren<CharacterControl>();

            if (charControl != null) 
            {
                busy = charControl.Busy;
            }

            // The single | evaluates both bool operands, but for plain bools its result is the
            // same as ||.
            if ((otherPlayer.IsCarrying | busy) || (otherPlayer.HeldGood != null && otherPlayer.HeldGood.Type != XItemTypes.None))
            {
                gr.Success = false;
                gr.Message = "Other player's hands are full";
                return gr;
            }
            if (otherPlayer.IsStunned)
            {
                gr.Success = false;
                gr.Message = "Other player is stunned!";
                return gr;
            }            
            if (otherPlayer.IsInteracting)
            {
                gr.Success = false;
                gr.Message = "Other player is busy!";
                return gr;
            }
            if (otherPlayer.Team != player.Team)
            {
                gr.Success = false;
                gr.Message = "You cannot give away your supplies to enemy. It's treason!";
                return gr;
            }
            // The passer's own empty hands are checked last, so rules about the receiver win. An
            // empty-handed pass to a rival, for example, reports the team message.
            if (player.HeldGood == null || (player.HeldGood != null && player.HeldGood.Type == XItemTypes.None)) 
            {
                
                gr.Success = false;
                gr.Message = "Empty handed for pass";
                return gr;
            }            
        }

        return gr;
    }
    /// <summary>
    /// Checks actions on a castle object. A null obj leaves decl null, so apart from Dance and
    /// EndInteract, which return earlier, only WearMinion, Repair and EndRepair get past the
    /// declaration test without an object.
    /// </summary>
    public GameResponse Check(RequestType type, Player player, CastleObject obj, string goodId)
    {
        XItem decl = null;
        GameResponse gr = new GameResponse();
        gr.Success = true;
        gr.RequestType = type;

        // Dance returns before every other test, including the tutorial limit and the stun check.
        if (type == RequestType.Dance)
        {
            // Skip other checks
            return gr;
        }

        Castle castle = null;

        // In tutorial games TutorialHelper can refuse any non-Dance action, and this runs even
        // before the stun check.
        if (CPlayerHelper.Instance.Game.GameType == GameTypes.Tutorial)
        {
            if (!TutorialHelper.Instance.CheckLimitation(type, player, obj))
            {
                gr.Success = false;
                gr.Message = "You need to fulfill your tutorial task";
                return gr;
            }
        }

        if (player.IsStunned)
        {
            gr.Success = false;
            gr.Message = "You are stunned!";
            return gr;
        }

        // Move and Drop skip the cooldown gate. Every other type needs the player's team castle to
        // report CoolDownIsEnded. The castle is looked up through CTeamHelper on a client and
        // through TeamHelper otherwise.
        switch (type)
        {
            case RequestType.Move:
            case RequestType.Drop:
                break;
            default:
                if (GameNetworkManager.Instance.IsClient)
                {
                    castle = CTeamHelper.GetTeamCastle(player.Team);
                }
                else
                {
                    castle = TeamHelper.GetCastle(player.Team);
                }

                if (!castle.CoolDownIsEnded)
                {
                    gr.Success = false;
                    gr.Message = "Game not started";
                    return gr;
                }
                break;
        }

        if (type == RequestType.EndRepair)
        {
            // EndRepair needs both a non-empty good id and a held good before the shared rules
            // below.
            if (string.IsNullOrEmpty(goodId) || player.HeldGood == null)
            {
                gr.Success = false;
                gr.Message = "no end repair";
                return gr;                
            }
        }

        if (type == RequestType.EndInteract)
        {
            // EndInteract is accepted here once it has passed the tutorial, stun and cooldown
            // tests.
            return gr;
        }

        if (obj != null)
        {
            decl = GameScenario.GetObjectDecleration(obj.Type, obj.Team);
        }

        // WearMinion requires a non-empty id, a non-null HeldGood, an item in the scene with that
        // id, and IsWeapon on that item. The weapon test reads the item found by id, not HeldGood.
        if (type == RequestType.WearMinion) 
        {
            if (string.IsNullOrEmpty(goodId))
            {
                gr.Success = false;
                gr.Message = "You don't have equipment for wear";
                return gr;
            }

            if (player.HeldGood == null)
            {
                gr.Success = false;
                gr.Message = "You are empty handed";
                return gr;
            }

            var match = PGHelper.Instance.Get(goodId);
            if (match == null)
            {
                gr.Success = false;
                gr.Message = "You don't have equipment for wear";
                return gr;
            }

            if (!match.IsWeapon) 
            {
                gr.Success = false;
                gr.Message = "Pg is not a weapon";
                return gr;
            }
        }

        // For example, Pick on an object with no declaration for the player's team fails here,
        // before CheckObjects runs.
        if (decl == null && type != RequestType.WearMinion && type != RequestType.Repair && type != RequestType.EndRepair)
        {
            gr.Success = false;
            gr.Message = "You can not do this";
            return gr;
        }

        // WearMinion is exempt from the control test. Every other type with a declaration needs
        // CheckControl to accept player.Type.
        if (decl != null && type != RequestType.WearMinion)
        {
            if (!decl.CheckControl(player.Type))
            {
                gr.Success = false;
                gr.Message = "This player can not control this item";
                return gr;
            }
        }

        // CheckObjects returns an empty string when its checks pass; any other text is returned
        // through GameResponse.Log instead of gr.
        string result = CheckObjects(type, obj, goodId);
        if (!string.IsNullOrEmpty(result)) 
        {
            return GameResponse.Log(result);
        }

        // Resolved by asset id across stored and held items. It may be null for types that never
        // use it.
        XItem pg = PGHelper.Instance.Get(goodId);

        if (type == RequestType.Put)
        {
            if (pg == null)
            {
                gr.Success = false;
                gr.Message = "There is no good for put";
                return gr;
            }

            // The local player is checked with the client-side combine test, and other players
            // with CheckCombine(pg, false). A true result lets the capacity rules below be
            // skipped.
            var combine = player.isLocalPlayer ? obj.CheckCombineOnClient(pg) : obj.CheckCombine(pg, false);
  
            if (obj.Upgrading)
            {
                gr.Success = false;
                gr.Message = "object upgrading";
                return gr;
            }

            // Zero capacity blocks every put unless the item combines with what the object holds.
            if (obj.Capacity == 0 && pg != null && !combine)
            {
                gr.Success = false;
                gr.Message = "You can not put item on this object";
                return gr;
            }

            if (player.HeldGood == null || player.HeldGood.Type == XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "Empty handed";
                return gr;
            }

            if (obj.Capacity <= obj.StoredObjects.Count && pg != null && !combine)
            {
                gr.Success = false;
                gr.Message = "No empty space for put";
            }

            // Unless the declaration accepts everything, a process input must match both the
            // item's type and its current state. An input for type T in one state does not accept
            // T in another state.
            if (!decl.CanTakeEverything && decl.Process.Inputs.Count(x => x.Type == pg.Type && x.State == pg.CurrentState) == 0)
            {
                gr.Success = false;
                gr.Message = "You can not put this pg on this item";
                return gr;
            }
            // BlockedObjects holds one entry per object level. The count test makes sure an entry
            // exists at obj.Level: level 1 needs at least two entries and reads entry [1], which
            // lists the types blocked at that level.
            if (decl.BlockedObjects.Count > 0 && decl.BlockedObjects.Count >= obj.Level + 1 && decl.BlockedObjects[obj.Level].Objects.Count(x => x == pg.Type) > 0)
            {
                gr.Success = false;
                gr.Message = "You can put " + pg.Type + " into this object";
                gr.AssetId = obj.AssetId;
                return gr;
            }

            if (obj.IsBusy)
            {
                gr.Success = false;
                gr.Message = "you can not put pg while working";
                return gr;
            }
        }
        else if (type == RequestType.Pick)
        {
            // Picking needs an object that is not busy and is marked pickable.
            if (obj.IsBusy)
            {
                gr.Success = false;
                gr.Message = "you can not pick pg while working";
                return gr;
            }

            if (!obj.IsPickable)
            {
                gr.Success = false;
                gr.Message = "you can not pick pg from this object";
                return gr;
            }
        }
        else if (type == RequestType.Drop)
        {
            // Drop is judged on HeldObject alone, not on HeldGood.
            if (player.HeldObject == null)
            {
                gr.Success = false;
                gr.Message = "empty handed";
                return gr;
            }
        }
        else if (type == RequestType.Move)
        {
            // Moving needs a moveable object that is not already moving, upgrading or selling, and
            // a player with no HeldObject.
            if (!obj.IsMoveable)
            {
                gr.Success = false;
                gr.Message = "You can not move this object";
                return gr;
            }

            if (obj.Moving)
            {
                gr.Success = false;
                gr.Message = "no way";
                return gr;
            }

            if (player.HeldObject != null)
            {
                gr.Success = false;
                gr.Message = "you are not empty handed";
                return gr;
            }

            if (obj.Upgrading)
            {
                gr.Success = false;
                gr.Message = "you can not move object while upgrading";
                return gr;
            }

            if (obj.Selling)
            {
                gr.Success = false;
                gr.Message = "you can not move object while selling";
                return gr;
            }

        }
        else if (type == RequestType.Interact)
        {
            if (obj == null)
            {
                gr.Success = false;
                gr.Message = "no castle object";
                return gr;
            }

            if (obj.Type == XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "no castle object";
                return gr;
            }

            if (!obj.IsInteractable)
            {
                gr.Success = false;
                gr.Message = "You can not interact with this object";
                return gr;
            }
            if (obj.Moving)
            {
                gr.Success = false;
                gr.Message = "you can not interact";
                return gr;
            }

            if (obj.IsWorking)
            {
                gr.Success = false;
                gr.Message = "Object already working";
                return gr;
            }

            // Trash is the only object type a player may interact with while holding a good of
            // non-None type.
            if (obj.Type != XItemTypes.Trash && player.HeldGood != null && player.HeldGood.Type != XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "You can not interact with table while holding pg";
                return gr;
            }

            // Carrying with no HeldGood means holding an object, which blocks interaction.
            if (player.IsCarrying && player.HeldGood == null)
            {
                gr.Success = false;
                gr.Message = "You can not interact while holding object";
                return gr;
            }

            if (obj.StoredObjects.Count > 0 && !obj.IsCleanable)
            {
                // Only the first stored entry in the dictionary's enumeration order is tested for
                // the Broken state.
                var storedToCheck = obj.StoredObjects.FirstOrDefault().Value;

                if (storedToCheck.CurrentState == ProductionGoodState.Broken)
                {
                    gr.Success = false;
                    gr.Message = "Item is already broken!";
                    return gr;
                }
            }

            // With nothing stored, an object that needs a good fails here. One that needs no good
            // fails at the later check unless it is nonfunctional, and a nonfunctional one goes
            // on.
            if (obj.StoredObjects.Count == 0 && obj.Process.RequiredGood != XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "There is no good for interaction";
                return gr;
            }

            // pg?.Type is null when no item was found, and a lifted comparison with null is false,
            // so a missing item never matches a blocked entry.
            if (decl.BlockedObjects.Count > 0 && decl.BlockedObjects.Count >= obj.Level + 1 && decl.BlockedObjects[obj.Level].Objects.Count(x => x == pg?.Type) > 0)
            {
                gr.Success = false;
                gr.Message = "You can use this object with " + pg.Type;
                gr.AssetId = obj.AssetId;
                return gr;
            }

            if (obj.StoredObjects.Count == 0 && obj.Process.RequiredGood == XItemTypes.None && !obj.IsNonfunctional)
            {
                gr.Success = false;
                gr.Message = "There is no good on castle object";
                return gr;
            }

            // For functional, non-cleanable objects, a first stored item already in the state of
            // the first process output counts as finished. Cleanable objects fail only when
            // nothing is left to clean.
            if (!obj.IsCleanable && !obj.IsNonfunctional)
            {
                XItem stored = obj.StoredObjects.FirstOrDefault().Value;
                CastleObjectResult output = obj.Process.Outputs.FirstOrDefault();

                if (stored.CurrentState == output.State)
                {
                    gr.Success = false;
                    gr.Message = "Interaction already completed for this good";
                    return gr;
                }
            }
            else if (obj.IsCleanable && obj.StoredObjects.Count == 0)
            {
                gr.Success = false;
                gr.Message = "Trash already cleaned";
                return gr;
            }

            // A null pg gives a null pg?.Type, which differs from any required good, so a missing
            // item also fails here.
            if (obj.Process.RequiredGood != XItemTypes.None && obj.Process.RequiredGood != pg?.Type)
            {
                gr.Success = false;
                gr.Message = string.Format("You need {0} for interaction", obj.Process.RequiredGood);
                return gr;
            }

            if (obj.Process.RequiredGood != XItemTypes.None && pg == null)
            {
                gr.Success = false;
                gr.Message = string.Format("You need {0} for interaction", obj.Process.RequiredGood);
                return gr;
            }


        }
        else if (type == RequestType.EndInteract)
        {
            if (player.IsCarrying)
            {
                gr.Success = false;
                gr.Message = "u can not end interact while holding pg";
                return gr;
            }

            if (obj == null)
            {
                gr.Success = false;
                gr.Message = "no castle object";
                return gr;
            }

            if (obj.Type == XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "no castle object";
                return gr;
            }
                 
        }
        else if (type == RequestType.Upgrade)
        {

            if (!obj.IsUpgradeable)
            {
                gr.Success = false;
                gr.Message = "You can not upgrade this object";
                return gr;
            }

            if (obj.IsBusy)
            {
                gr.Success = false;
                gr.Message = "You can not upgrade this object while is working";
                return gr;
            }

            if (obj.Upgrading)
            {
                gr.Success = false;
                gr.Message = "Object already upgrading";
                return gr;
            }

            // Racks and infinite objects may be upgraded with items on them; other objects must be
            // empty.
            bool isRack = obj.Type == XItemTypes.ArbaletRack || obj.Type == XItemTypes.ArmorRack || obj.Type == XItemTypes.ShieldRack || obj.Type == XItemTypes.SwordRack;

            if (obj.StoredObjects.Count > 0 && !obj.IsInfinite && !isRack) 
            {
                gr.Success = false;
                gr.Message = "You can not upgrade while pg on table";
                return gr;
            }

            if (player.IsCarrying)
            {
                gr.Success = false;
                gr.Message = "You can not upgrade while holding pg";
                return gr;
            }

            if (obj.Moving)
            {
                gr.Success = false;
                gr.Message = "you can not uphrade object while moving";
                return gr;
            }

            if (player.HeldGood != null && player.HeldGood.Type != XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "You can not upgrade while holding pg";
                return gr;
            }

        }
        else if (type == RequestType.Sell)
        {
            // The count includes obj itself. A non-destroyable object can be sold only when the
            // team owns at least two of its type, so a count of 1 fails.
            var count = FindObjectsOfType<CastleObject>().Count(x => x.Team == player.Team && x.Type == obj.Type);

            if (!obj.IsDestroyable && count < 2)
            {
                gr.Success = false;
                gr.Message = "You can not destroy this object";
                return gr;
            }

            if (obj.Upgrading) 
            {
                gr.Success = false;
                gr.Message = "Object upgrading. No sell!!";
                return gr;
            }

            if (obj.Selling) 
            {
                gr.Success = false;
                gr.Message = "Object is selling by another user";
                return gr;
            }

            if (obj.IsBusy)
            {
                gr.Success = false;
                gr.Message = "you can not sell while working";
                return gr;
            }

            if (obj.StoredObjects.Count > 0 && !obj.IsInfinite)
            {
                gr.Success = false;
                gr.Message = "you can not sell object while contains pg";
                return gr;
            }

            if (obj.Moving)
            {
                gr.Success = false;
                gr.Message = "you can not sell object while moving";
                return gr;
            }

        }
        else if (type == RequestType.CancelSell)
        {
            // Cancelling a sale needs a destroyable object that is idle and not moving.
            if (!obj.IsDestroyable)
            {
                gr.Success = false;
                gr.Message = "Can not cancel";
                return gr;
            }

            if (obj.IsWorking || obj.IsBusy)
            {
                gr.Success = false;
                gr.Message = "Can not cancel";
                return gr;
            }
            
            if (obj.Moving)
            {
                gr.Success = false;
                gr.Message = "you can not cancel object while moving";
                return gr;
            }
        }
        else if (type == RequestType.CancelUpgrade)
        {
            // Cancelling an upgrade follows the same idle and not-moving rules, but needs an
            // upgradeable object instead.
            if (!obj.IsUpgradeable)
            {
                gr.Success = false;
                gr.Message = "Can not cancel";
                return gr;
            }

            if (obj.IsWorking || obj.IsBusy)
            {
                gr.Success = false;
                gr.Message = "Can not cancel";
                return gr;
            }

            if (obj.Moving)
            {
                gr.Success = false;
                gr.Message = "you can not cancel object while moving";
                return gr;
            }
        }
        else if (type == RequestType.Climb)
        {

            // Climbing needs empty hands: no good of non-None type and not carrying.
            if (player.HeldGood != null && player.HeldGood.Type != XItemTypes.None)
            {
                gr.Success = false;
                gr.Message = "You can not climb while holding pg";
                return gr;
            }

            if (player.IsCarrying)
            {
                gr.Success = false;
                gr.Message = "You can not climb while carrying something";
                return gr;
            }
        }

        return gr;
    }
    /// <summary>
    /// Uses the team's Castle declaration. The player must be able to control it and must hold a
    /// non-null item matching RequiredGood (any item when that is None), and the castle must be
    /// damaged.
    /// </summary>
    public GameResponse CheckRepairPermission(RequestType type, Player player, Castle castle, XItem pg) 
    {
        XItem decl = GameScenario.GetObjectDecleration(XItemTypes.Castle, player.Team);
        GameResponse gr = new GameResponse();
        gr.Success = true;

        if (!decl.CheckControl(player.Type))
        {
            gr.Success = false;
            gr.Message = "This player can not control this item";
            return gr;
        }

        if (pg == null || ((decl.Process.RequiredGood != XItemTypes.None) && (decl.Process.RequiredGood != pg.Type)))
        {
            gr.Success = false;
            gr.Message = string.Format("You need {0} for interaction", decl.Process.RequiredGood);
            return gr;
        }

        // Health equal to MaxHealth, such as 100 of 100, counts as needing no repair.
        if (castle.Health >= castle.MaxHealth) 
        {
            gr.Success = false;
            gr.Message = "Castle no need to repair!";
            return gr;
        }
        return gr;
    }
    /// <summary>
    /// Same control and item rules as CheckRepairPermission but without the health test, so a
    /// repair may end even at full health.
    /// </summary>
    public GameResponse CheckEndRepair(Player player, Castle castle, XItem pg)
    {
        XItem decl = GameScenario.GetObjectDecleration(XItemTypes.Castle, player.Team);
        GameResponse gr = new GameResponse();
        gr.Success = true;

        if (!decl.CheckControl(player.Type))
        {
            gr.Success = false;
            gr.Message = "This player can not control this item";
            return gr;
        }

        if (pg == null || ((decl.Process.RequiredGood != XItemTypes.None) && (decl.Process.RequiredGood != pg.Type)))
        {
            gr.Success = false;
            gr.Message = string.Format("You need {0} for interaction", decl.Process.RequiredGood);
            return gr;
        }
        return gr;
    }

    /// <summary>
    /// Returns an error message, or an empty string when the checks pass. Pick and Put need both
    /// the object and an item found by goodId; Interact, Upgrade and Move need only the object.
    /// </summary>
    string CheckObjects(RequestType type, CastleObject co, string goodId) 
    {
        if (type == RequestType.Pick || type == RequestType.Put)
        {
            if (co == null)
            {
                return "Castle object not found";
            }
            if (PGHelper.Instance.Get(goodId) == null)
            {
                return "PG not found : " + goodId;
            }
        }
        else if (type == RequestType.Interact || type == RequestType.Upgrade || type == RequestType.Move)
        {
            if (co == null)
            {
                return "Castle object not found";
            }
        }
        
        return "";
    }

    /// <summary>
    /// Returns true when the team has reached the quota and false while below it. Objects count
    /// only when the declaration is purchasable, and a given assetId takes one off the count. With
    /// MaxAllowedCount 3 and three objects, the result is true without an id (3 &lt; 3 fails) and
    /// false with one (2 &lt; 3).
    /// </summary>
    public bool CheckObjectQuota(int team, XItemTypes type, string assetId = null) 
    {
        XItem decl = GameScenario.GetObjectDecleration(type, team);

        if (FindObjectsOfType<CastleObject>().Where(x => x.Type == type && x.Team == team && decl.IsPurchasable).ToArray().Length - (string.IsNullOrEmpty(assetId) ? 0 : 1) < decl.MaxAllowedCount)
        {
            return false;
        }

        return true;
    }

}
