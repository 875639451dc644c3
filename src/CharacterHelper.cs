/*
 * Turns the local character's input into requests on its Player and applies the results of those
 * actions to the character, its carried objects and its animations. Init must run first to attach
 * the CharacterControl. Request methods consult OH and the carry and Busy state, then send a
 * request with a callback that sets Busy; the Start, End, PickUp, Put and Wear handlers apply the
 * outcome and mostly clear Busy again. Dance and slap have local cooldowns of 30 and 15 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterHelper : MonoBehaviour {
    /// <summary>
    /// Blocks re-entry into RequestPutOrPickUpItem; cleared at the end of that method and by
    /// PickUpProductionObject.
    /// </summary>
    public bool InProgress;
    /// <summary>
    /// False during the 15-second SlapControl cooldown; Init sets it true.
    /// </summary>
    public bool CanSlap;
    /// <summary>
    /// Cleared for 30 seconds by DanceCoolDown.
    /// </summary>
    private bool _canDance = true;

    /// <summary>
    /// Set by Init; every other method dereferences it, so Init must run before any of them.
    /// </summary>
    public CharacterControl _cc;

    public void Init(CharacterControl cc) {
        _cc = cc;
        CanSlap = true;
    }

    public void RequestSell() {
        // The callback passed with the request sets Busy on the character.
        _cc.Player.SendRequest(RequestType.Sell, OH.ActiveCastleObject(), null, () => {
            _cc.Busy = true;
        });
    }

    public void RequestDance() {
        if (!_canDance) return;

        // The cooldown starts when the request is sent, regardless of its outcome; starting it by
        // name ties it to the method name DanceCoolDown.
        StartCoroutine("DanceCoolDown");
        _cc.Player.SendRequest(RequestType.Dance, OH.ActiveCastleObject(), null, () => {
            _cc.Busy = true;
        });
    }

    private IEnumerator DanceCoolDown() {
        _canDance = false;
        yield return new WaitForSeconds(30f);
        _canDance = true;
    }

    public void RequestUpgrade() {
        _cc.Player.SendRequest(RequestType.Upgrade, OH.ActiveCastleObject(), null, () => {
            _cc.Busy = true;
        });
    }

    public void RequestCancelUpgrade() {
        // Cancel requests pass no callback, so Busy is left unchanged.
        _cc.Player.SendRequest(RequestType.CancelUpgrade, OH.ActiveCastleObject(), null, null);
    }

    public void RequestCancelSell() {
        _cc.Player.SendRequest(RequestType.CancelSell, OH.ActiveCastleObject(), null, null);
    }

    public void RequestCarryOrDrop() {
        // When not carrying, a move is requested only for a movable, idle object with no move
        // already pending; LocalCarry is set before sending, so repeated presses send one request
        // until EndMove clears it.
        if (!_cc.Player.IsCarrying) {
            if (OH.IsMoveable() && !OH.IsWorking() && !_cc.Busy && !_cc.Player.LocalCarry) {
                _cc.Player.LocalCarry = true;
                _cc.Player.SendRequest(RequestType.Move, OH.ActiveCastleObject(), null, () => {
                    OH.DestroySlider();
                    _cc.Busy = true;
                });
            }
        }
        else {
            // When carrying, a drop is sent only if the held item reports it can drop and has a
            // placement dummy, whose transform becomes the drop target.
            if (_cc.Player.HeldItem != null) {
                _cc.Player.HeldItem.GetDropped(out var canDrop);
                
                if (canDrop && !_cc.Busy && _cc.Player.HeldItem.ActiveDummy) {
                    OH.DestroySlider();
                    _cc.Player.RequestDrop(_cc.Player.HeldItem.CastleObj, _cc.Player.HeldItem.ActiveDummy.transform, () => {
                        _cc.Busy = true;
                    });
                }
            }
        }
    }

    public void RequestInteraction() {
        // Busy blocks every interaction. Branches are tried in order: wall repair with the held
        // good, slapping another player, climbing a ladder, otherwise a generic interact with the
        // held good.
        if (_cc.Busy) return;

        if (OH.IsWall()) {
            _cc.Player.SendRequest(RequestType.Repair, null, _cc.Player.HeldGood, () => {
                _cc.Busy = true;
            });
        }
        else if (OH.IsPlayer() && CanSlap) {
            _cc.Player.SendPlayerRequest(RequestType.Slap, OH.ActivePlayer(), null, () => {
                // The slap cooldown starts in the callback, not when the request is sent, unlike
                // the dance cooldown.
                StartCoroutine("SlapControl");
                _cc.Busy = true;
            });
        }
        else if (OH.Type() == XItemTypes.Ladder) {
            _cc.Player.SendRequest(RequestType.Climb, OH.ActiveCastleObject(), null, () => {
                _cc.Busy = true;
            });
        }
        else {
            _cc.Player.SendRequest(RequestType.Interact, OH.ActiveCastleObject(), _cc.Player.HeldGood, () => {
                _cc.Busy = true;
            });
        }
    }

    private IEnumerator SlapControl() {
        CanSlap = false;
        yield return new WaitForSeconds(15f);
        CanSlap = true;
    }

    public void RequestEndInteraction() {
        if (OH.Type() == XItemTypes.Ladder) {
            // Ending a climb looks up this team's first ladder in the scene rather than using the
            // active castle object.
            var obj = FindObjectsOfType<CastleObject>().FirstOrDefault(x => x.Type == XItemTypes.Ladder && x.Team == _cc.Player.Team);
            _cc.Player.SendRequest(RequestType.EndClimb, obj, null, () => {
                _cc.Busy = true;
            });
        }
        else {
            // Busy is cleared before sending, since the wall and interact end requests pass no
            // callback.
            _cc.Busy = false;
            if (OH.IsWall()) {
                _cc.Player.SendRequest(RequestType.EndRepair, null, _cc.Player.HeldGood, null);
            }
            else {
                _cc.Player.SendRequest(RequestType.EndInteract, OH.ActiveCastleObject(), null, null);
            }
        }
    }

    public void RequestPutOrPickUpItem() {
        // First match wins: empty-handed at a castle object while not interacting picks up; an
        // active Minion gets the held good worn; another player gets the held good passed;
        // otherwise the carried good is put on the active object.
        if (!_cc.Player.IsCarrying && OH.ActiveCastleObject() != null && !_cc.Player.IsInteracting) {
            if (OH.ActiveType() != ActiveObjectTypes.PickUp) {
                if (!InProgress && !_cc.Busy) {
                    InProgress = true;
                    if (!OH.IsWall() && OH.ActiveCastleObject() != null && OH.ActiveCastleObject().StoredObjects.Count > 0) {
                        // Takes the last entry of StoredObjects; if its Value is null nothing is
                        // sent.
                        var first = OH.ActiveCastleObject().StoredObjects.Last();
                        if (first.Value != null) {
                            _cc.Player.SendRequest(RequestType.Pick, OH.ActiveCastleObject(), first.Value, () => {
                                OH.DestroySlider();
                                _cc.Busy = true;
                            });
                        }
                    }
                }
            }
            else {
                // A PickUp-type target sends nothing from this branch.
                InProgress = false;
            }
        }
        else if (OH.ActiveType() == ActiveObjectTypes.Minion) {
            _cc.Player.SendRequest(RequestType.WearMinion, OH.ActiveCastleObject(), _cc.Player.HeldGood, () => {
                _cc.Busy = true;
            });
        }
        else if (OH.IsPlayer()) {
            // A held horse is never passed to another player.
            if (_cc.Player.HeldGood != null && _cc.Player.HeldGood.Type == XItemTypes.Horse) return;
            
            _cc.Player.SendPlayerRequest(RequestType.PassItem, OH.ActivePlayer(), _cc.Player.HeldGood, () => {
                _cc.Busy = true;
            });
        }
        else if (OH.ActiveType() != ActiveObjectTypes.PickUp) {
            _cc.Player.SendRequest(RequestType.Put, OH.ActiveCastleObject(), _cc.CarryingGood, () => {
                OH.DestroySlider();
                _cc.Busy = true;
            });
        }

        // Cleared on every path, so InProgress only blocks re-entry while this call runs.
        InProgress = false;
    }

    public void RequestRotate() {
        // Does nothing when no item is held.
        _cc.Player.HeldItem?.RotateItem();
    }

    public void RequestBuyItem(XItemTypes type) {
        _cc.Player.BuyRequest(type);
    }

    public void StartMove(PlayerAction action) {
        // The moved object is resolved by AssetId through COHelper; if it is unknown here, only
        // Busy is cleared.
        var co = COHelper.Get(action.Co.AssetId);

        if (co == null) {
            _cc.Busy = false;
            return;
        }

        if (co.ForceShownIndicator) {
            co.ItemObj.CloseIndicator();
        }

        co.ItemObj.OnMoveStart();

        // The carrier is recorded before the object is attached to the character and the carry
        // animation starts.
        co.ItemObj.SetCarrier(_cc.Player);
        
        _cc.CarryItem(co);

        _cc.CharacterAnimator.SetCarryState();
        _cc.Busy = false;
    }

    /// <summary>
    /// Same as the action overload for an object already in hand, without the lookup or indicator
    /// handling; here the carrier is set after the carry state.
    /// </summary>
    public void StartMove(CastleObject co) {
        co.ItemObj.OnMoveStart();
        _cc.CarryItem(co);

        _cc.CharacterAnimator.SetCarryState();
        
        co.ItemObj.SetCarrier(_cc.Player);
        _cc.Busy = false;
    }

    /// <summary>
    /// Runs for both completed and cancelled moves; cells are cleared and the drop applied only
    /// when not cancelled and the object is still known here.
    /// </summary>
    public void EndMove(PlayerAction action) {
        // Co may be null, so every lookup and call on it is null-conditional.
        var castleObj = COHelper.Get(action.Co?.AssetId);

        castleObj?.ItemObj.OnMoveEnded();
        castleObj?.ItemObj.DestroyDummy();

        if (!action.IsCancel && castleObj != null) {
            castleObj.ItemObj.ClearCells();
            castleObj.ItemObj.GetDropped(out var dropped);
        }


        // Character-side state is reset on every path, cancelled or not, and releasing LocalCarry
        // lets RequestCarryOrDrop start another move.
        _cc.Player.LocalCarry = false;
        _cc.CharacterAnimator.SetIdleState();
        _cc.Player.HeldItem = null;
        _cc.DestroyDummyBox();
        _cc.Busy = false;
        _cc._ProcessEnd();
        // Clears the carrier on the action's object itself, not on the one found through COHelper.
        action.Co?.ItemObj.SetCarrier(null);
    }

    public void StartRepair(PlayerAction action) {
        _cc.CharacterAnimator.SetRepairState();
        // The repair sound plays from this team's castle audio source; EndRepair stops the same
        // clip there.
        var source = CTeamHelper.GetTeamCastle(_cc.Player.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Repair, source);
    }

    public void EndRepair(PlayerAction action) {
        _cc.CharacterAnimator.EndRepair();
        _cc.CharacterAnimator.SetHammerPose();

        // After repair the hammer pose becomes the hand anchor, and the carried object is snapped
        // to it with zero local position and rotation.
        _cc.HandRef = _cc.CharacterAnimator._hammerPose;
        _cc.CarryingObject.transform.SetParent(_cc.HandRef.transform);
        
        _cc.CarryingObject.transform.localPosition = Vector3.zero;
        _cc.CarryingObject.transform.localRotation = Quaternion.Euler(Vector3.zero);

        _cc.Busy = false;

        CTeamHelper.GetTeamCastle(_cc.Player.Team).CastleAudioHelper.StopClip(AudioKey.Repair);
    }

    public void StartInteract(PlayerAction action) {
        var co = COHelper.Get(action.Co.AssetId);

        if (co != null) {
            if (_cc != null) {
                // The player turns to face the object, except for a DisposeLever.
                if (co.Type != XItemTypes.DisposeLever) {
                    _cc.Player.transform.LookAt(co.transform);
                }
            }

            // Interact is skipped when the object has no Item child, but the interaction animation
            // still starts.
            co.GetComponentInChildren<Item>()?.Interact(_cc);

            _cc.CharacterAnimator.SetInteractionAnimation(action.Co);
        }
    }

    public void StartClimb(PlayerAction action) {
        var co = COHelper.Get(action.Co.AssetId);
        if (co != null) {
            // Unlike StartInteract, an Item child is required here; Interact runs before the
            // interactor is recorded.
            co.GetComponentInChildren<Item>().Interact(_cc);
            co.GetComponentInChildren<Item>().SetInteractorCC(_cc);
        }
    }

    public void EndInteract(PlayerAction action) {
        var co = COHelper.Get(action.Co.AssetId);

        if (co != null) {
            co.GetComponentInChildren<Item>()?.EndInteract();
        }

        // The animation end and Busy reset run even when the object is not found here.
        _cc.CharacterAnimator.EndInteractionAnimation(action.Co);

        _cc.Busy = false;
    }

    public void PickUpProductionObject(PlayerAction action) {
        // Without an action and a picked good nothing happens, not even the Busy reset; a missing
        // Co skips the pickup but still clears InProgress and Busy.
        if (action == null || action.Po == null) return;

        if (action.Co != null) {
            _cc.Player.HeldGood = action.Po;
            _cc.CarryingGood = _cc.Player.HeldGood;
            _cc.CharacterAnimator.SetPOPose();
            
            // The carried visual is a new instance loaded from Resources by the good's path and
            // must carry a ProductionGood component.
            GameObject obj = Instantiate(Resources.Load(action.Po.ResourceFullPath()) as GameObject);
            _cc.CarryingObject = obj.GetComponent<ProductionGood>();
            _cc.CarryingObject.SetData(action.Po);

            var co =COHelper.Get(action.Co.AssetId);
            // A horse is placed at the source object's position instead of being parented; other
            // goods are snapped to HandRef at zero offset.
            if(_cc.CarryingGood.Type == XItemTypes.Horse) {
                if (_cc.CarryingObject != null && co != null) {
                    _cc.CarryingObject.transform.position = co.transform.position;
                    _cc.CarryingObject.PickUp(_cc);
                }
            } 
            else {
                _cc.CarryingObject.transform.SetParent(_cc.HandRef.transform);
                _cc.CarryingObject.transform.localPosition = Vector3.zero;
                _cc.CarryingObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                _cc.CarryingObject.PickUp(_cc);
                _cc.CarryingObject.CheckForPoseException();
            }

            _cc.CharacterAnimator.SetPickupAnimation();

            if (co != null) {
                // After Take on the source's Item, every ProductionGood under the source with the
                // picked AssetId is destroyed, leaving only the new carried instance.
                co.GetComponentInChildren<Item>().Take();
            }

            var existingObject = action.Co.GetComponentsInChildren<ProductionGood>()
                .Where(x => x.Pg != null && x.Pg.AssetId == action.Po.AssetId);

            foreach (var good in existingObject) {
                Destroy(good.gameObject);
            }
        }

        InProgress = false;
        _cc.Busy = false;
    }

    /// <summary>
    /// Mirrors PickUpProductionObject for a good passed by another player: it also sets
    /// NetworkIsCarrying and the carry state, never calls Take or destroys copies, and leaves Busy
    /// and InProgress untouched.
    /// </summary>
    public void PickUpProductionGoodFromOtherPlayer(PlayerAction action) {
        _cc.Player.HeldGood = action.Po;
        _cc.CarryingGood = _cc.Player.HeldGood;
        _cc.Player.NetworkIsCarrying = true;
        _cc.CharacterAnimator.SetPOPose();
        _cc.CharacterAnimator.SetCarryState();
        GameObject obj = Instantiate(Resources.Load(action.Po.ResourceFullPath()) as GameObject);
        _cc.CarryingObject = obj.GetComponent<ProductionGood>();
        _cc.CarryingObject.SetData(action.Po);

        // For a horse, the good's AssetId must resolve through COHelper, since that object's
        // position is used directly.
        var co =COHelper.Get(action.Po.AssetId);
        if(_cc.CarryingGood.Type == XItemTypes.Horse) {
            if (_cc.CarryingObject != null) {
                _cc.CarryingObject.transform.position = co.transform.position;
                _cc.CarryingObject.PickUp(_cc);
            }
        } 
        else {
            _cc.CarryingObject.transform.SetParent(_cc.HandRef.transform);
            _cc.CarryingObject.transform.localPosition = Vector3.zero;
            _cc.CarryingObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
            _cc.CarryingObject.PickUp(_cc);
            _cc.CarryingObject.CheckForPoseException();
        }

        _cc.CharacterAnimator.SetPickupAnimation();

        //Dont destroy and dont take item.
    }

    public void RemoveProductionGoodFromPlayer() {
        // Does nothing unless an object is carried; all children of HandRef are destroyed before
        // the carry state is cleared and Busy reset.
        if (_cc.CarryingObject != null) {
            if (_cc.HandRef != null) {
                foreach (var ch in _cc.HandRef) {
                    Destroy(((Transform)ch).gameObject);
                }
            }

            _cc.CarryingObject.Put();
            _cc.CharacterAnimator.SetIdle();
            _cc.CarryingGood = null;
            _cc.CarryingObject = null;
            _cc.Player.HeldGood = null;

            _cc.Busy = false;
        }
    }

    public void PutProductionObject(PlayerAction action) {
        // With no target or a target of type None the good is dropped in place; a
        // ForgeHammerContainer under the hand is kept, other hand children are destroyed.
        if (action.Co == null || action.Co.Type == XItemTypes.None) {
            if (_cc.CarryingObject != null) {
                if (_cc.HandRef != null) {
                    foreach (Transform ch in _cc.HandRef) {
                        if (ch.GetComponent<ForgeHammerContainer>() == null) {
                            Destroy(ch.gameObject);
                        }
                    }
                }

                _cc.CarryingObject.Put();

                _cc.CarryingGood = null;
                _cc.CarryingObject = null;
                _cc.Player.HeldGood = null;

                if (_cc.Player.HeldGood == null) {
                    _cc.CharacterAnimator.SetIdle();
                }

                _cc.Busy = false;
            }
        }
        else {
            var co = COHelper.Get(action.Co.AssetId);
            // KeepObjectInHand on the target's process keeps the hand contents and leaves Busy
            // set; otherwise a carried horse and every hand child except a ForgeHammerContainer
            // are destroyed and Busy is cleared below.
            if (!co.Process.KeepObjectInHand) {
                if (_cc.CarryingObject != null) {
                    if (_cc.CarryingObject.Pg.Type == XItemTypes.Horse) {
                        Destroy(_cc.CarryingObject.gameObject);
                    }
                }

                if (_cc.HandRef != null) {
                    foreach (Transform ch in _cc.HandRef) {
                        if (ch.GetComponent<ForgeHammerContainer>() == null) {
                            Destroy(ch.gameObject);
                        }
                    }
                }
            }

            if (_cc.CarryingObject != null) {
                if (_cc != null) {
                    _cc.Player.transform.LookAt(co.transform);
                }

                // The target's Item receives the put before the carried object is released and the
                // put animation for that target is chosen.
                co.ItemObj.Put(_cc);

                _cc.CarryingObject.Put();
                _cc.CharacterAnimator.SetIdle();
                _cc.CharacterAnimator.SetPutAnimation(co);

                _cc.CarryingGood = null;
                _cc.CarryingObject = null;
                _cc.Player.HeldGood = null;
            }

            if (!co.Process.KeepObjectInHand) {
                _cc.Busy = false;
            }
        }
    }

    public void MinionWear(PlayerAction action) {
        // A carried horse object is destroyed, then every hand child; Wear(true) marks a correct
        // wear.
        if (_cc.CarryingObject != null) {
            if (_cc.CarryingObject.Pg.Type == XItemTypes.Horse) {
                Destroy(_cc.CarryingObject.gameObject);
            }
        }

        _cc.CarryingGood = null;
        _cc.CarryingObject = null;
        if (_cc.HandRef != null) {
            foreach (var ch in _cc.HandRef) {
                Destroy(((Transform)ch).gameObject);
            }
        }

        _cc.CharacterAnimator.SetIdleState();
        _cc.CharacterAnimator.Wear(true);
        _cc.Busy = false;
        _cc.Player.HeldGood = null;
    }


    public void MinionWrongWear() {
        // Same cleanup as MinionWear, but Wear(false) marks a wrong wear.
        if (_cc.CarryingObject != null) {
            if (_cc.CarryingObject.Pg.Type == XItemTypes.Horse) {
                Destroy(_cc.CarryingObject.gameObject);
            }
        }

        _cc.CarryingGood = null;
        _cc.CarryingObject = null;
        if (_cc.HandRef != null) {
            foreach (var ch in _cc.HandRef) {
                Destroy(((Transform)ch).gameObject);
            }
        }

        _cc.CharacterAnimator.SetIdleState();
        _cc.CharacterAnimator.Wear(false);
        _cc.Busy = false;
        _cc.Player.HeldGood = null;
    }
}
