/*
 * Turns per-frame Unity input into game actions for the local character. Each frame Update polls
 * the listeners in a fixed order. The shared CurrentKey string acts as a lock, so only one key's
 * gesture is tracked at a time, and StopRoutine releases it. Carry and PickUp use the
 * ListenRoutine coroutine to tell a tap, a started hold and a completed hold apart, and CallAction
 * maps each key and phase to a CharacterControl request. The Commander assign keys only act after
 * SetPlayerType has cached the Commander, and the Can flags let other code switch the listeners
 * off.
 */
using System.Collections;
using UnityEngine;

public class InputHelper : Singleton<InputHelper>
{
    public enum ControlTypes
    {
        Default,
        BuyMenu,
        Moving,
        Ballista
    }
    
    public CharacterControl CharacterControl;
    /// <summary>
    /// Name of the input whose gesture is in progress, or null when idle. Every listener checks for
    /// null before starting, so a held key blocks the others until StopRoutine clears it.
    /// </summary>
    public string CurrentKey;
    public bool IsListening;
    /// <summary>
    /// Set by ListenRoutine once the hold passes SecondActionStartTime. From then on a release
    /// becomes IAT.Cancel, unless HoldComplete is also set.
    /// </summary>
    public bool SecondActionStarted;
    public bool HoldComplete;
    /// <summary>
    /// Flips on each Ballista release in ListenInteract, so releases alternate between starting the
    /// interaction (IAT.First) and ending it (IAT.SecondEnd).
    /// </summary>
    public bool Toggle;
    public PlayerType PlayerType;
    public Commander Commander;
    public bool GamePadConnected;
    /// <summary>
    /// True while the Carry button owns the Carry gesture, so the Sell axis resting at 0 does not
    /// end that gesture in the same frame.
    /// </summary>
    bool _isKeyboard;
    /// <summary>
    /// Hold timings in seconds. Example: press at 0 s and release at 0.3 s, and the release sends
    /// IAT.First. Release at 1 s, and SecondStart has already fired at 0.5 s, so the release sends
    /// IAT.Cancel. Release after 2.5 s (0.5 + 2), and the release sends IAT.Complete.
    /// </summary>
    float SecondActionStartTime = 0.5f;
    float SecondActionCallTime = 2;

    /// <summary>
    /// Each flag gates the listener with the matching name, and DisableAll and EnableAll set all
    /// five together. ListenEggs has no gate, so J still works after DisableAll.
    /// </summary>
    public bool CanCarry = true;
    public bool CanPick = true;
    public bool CanInteract = true;
    public bool CanAssign = true;
    public bool CanRotate = true;
    // Start is called before the first frame update
    void Start()
    {
        CurrentKey = null;
        // Runs for the object's lifetime and polls the joysticks once a second.
        StartCoroutine(CheckControllers());
    }

    public void DisableAll()
    {
        CanCarry = false;
        CanPick = false;
        CanInteract = false;
        CanAssign = false;
        CanRotate = false;
    }

    public void EnableAll()
    {
        CanCarry = true;
        CanPick = true;
        CanInteract = true;
        CanAssign = true;
        CanRotate = true;
    }

    void Update()
    {
        ListenCarry();
        ListenPick();
        ListenInteract();
        ListenAssign();
        ListenRotate();
        ListenEggs();
    }

    public void SetPlayerType(PlayerType type)
    {
        PlayerType = type;
        // ListenAssign needs this Commander to be non-null, so the assign keys do nothing until
        // this has been called.
        Commander = Singleton<CPlayerHelper>.Instance.Player.PlayerClientObject.GetComponent<Commander>();
    }
    void ListenEggs()
    {
        if (Input.GetKeyDown(KeyCode.J))
        {
            CharacterControl.CH.RequestDance();
        }
    }
    void ListenAssign()
    {
        if (!CanAssign) return;
        // The assign keys only act for a Commander whose Player is not Twitch-connected.
        if ( PlayerType == PlayerType.Commander && !(Commander == null) && Commander.Player != null && !Commander.Player.IsTwitchConnected)
        {
            // A button release clears CurrentKey at once through StopRoutine, so these button
            // assigns have no cooldown.
            if (Input.GetButtonUp("AssignInfantry") && CurrentKey == null)
            {
                CurrentKey = "AssignInfantry";
                Commander.RequestInfantry();
                StopRoutine();
            }
            
            if (Input.GetButtonUp("AssignArcher") && CurrentKey == null)
            {
                CurrentKey = "AssignArcher";
                Commander.RequestArcher();
                StopRoutine();
            }
            
            if (Input.GetButtonUp("AssignCavalry") && CurrentKey == null)
            {
                CurrentKey = "AssignCavalry";
                Commander.RequestCavalry();
                StopRoutine();
            }
            
            if (Input.GetButtonUp("OrderSiegeWeapon") && CurrentKey == null)
            {
                CurrentKey = "OrderSiegeWeapon";
                Commander.CreateSiegeWeapon();
                StopRoutine();
            }
            // A D-pad axis stays non-zero while held, so CurrentKey stays set and StopRoutine runs
            // 1 s later through Invoke. Holding the pad therefore repeats the request about once a
            // second.
            if (Input.GetAxis("DPadV") > 0 && CurrentKey == null)
            {
                CurrentKey = "AssignInfantry";
                Commander.RequestInfantry();
                Invoke("StopRoutine", 1f);
            }
            
            if (Input.GetAxis("DPadH") > 0 && CurrentKey == null)
            {
                CurrentKey = "AssignArcher";
                Commander.RequestArcher();
                Invoke("StopRoutine", 1f);
            }
            if (Input.GetAxis("DPadV") < 0 && CurrentKey == null)
            {
                CurrentKey = "AssignCavalry";
                Commander.RequestCavalry();
                Invoke("StopRoutine", 1f);
            }
            if (Input.GetAxis("DPadH") < 0 && CurrentKey == null)
            {
                CurrentKey = "OrderSiegeWeapon";
                Commander.CreateSiegeWeapon();
                Invoke("StopRoutine", 1f);
            }
        }
    }
    void ListenRotate()
    {
        if (!CanRotate) return;
        // Rotate acts on release only, and only if this listener also took the press.
        if (Input.GetButtonDown("Rotate") && CurrentKey == null)
        {
            CurrentKey = "Rotate";
        }
        if (Input.GetButtonUp("Rotate") && CurrentKey == "Rotate")
        {
            CallAction("Rotate", IAT.First);
            StopRoutine();
        }
    }

    void ListenInteract()
    {
        if (!CanInteract) return;
        // On press, the listed castle object types fire IAT.First at once, and so does a player or
        // wall target with no castle object. Other castle object types, such as Ballista, wait for
        // the release.
        if (Input.GetButtonDown("Interact") && CurrentKey == null)
        {
            CurrentKey = "Interact";
            if (OH.ActiveCastleObject() != null)
            {
                if (OH.ActiveCastleObject().Type == XItemTypes.DisposeLever)
                {
                    CallAction("Interact", IAT.First);
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Anvil
                         || OH.ActiveCastleObject().Type == XItemTypes.CastleWall)
                {
                    CallAction("Interact", IAT.First);
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Ladder)
                {
                    CallAction("Interact", IAT.First);
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Trash)
                {
                    CallAction("Interact", IAT.First);
                }
            }
            else if (OH.ActivePlayer() != null || OH.IsWall())
            {
                CallAction("Interact", IAT.First);
            }
        }

        if (Input.GetButtonUp("Interact") && CurrentKey == "Interact")
        {
            if (OH.ActiveCastleObject() != null)
            {
                if (OH.ActiveCastleObject().Type == XItemTypes.DisposeLever)
                {
                    CallAction("Interact", IAT.SecondEnd);
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Anvil
                         || OH.ActiveCastleObject().Type == XItemTypes.CastleWall)
                {
                    CallAction("Interact", IAT.SecondEnd);
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Ladder)
                {
                    //Do nothing, ladder is hold
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Trash)
                {
                    CallAction("Interact", IAT.SecondEnd);
                }
                else if (OH.ActiveCastleObject().Type == XItemTypes.Ballista)
                {
                    // A Ballista gets nothing on press. Its first release starts the interaction
                    // and the next release ends it.
                    if (!Toggle)
                    {
                        Toggle = true;
                        CallAction("Interact", IAT.First);
                    }
                    else
                    {
                        Toggle = false;
                        CallAction("Interact", IAT.SecondEnd);
                    }
                }
            }
            else if (OH.IsWall())
            {
                CallAction("Interact", IAT.SecondEnd);
            }
            else if (OH.IsPlayer())
            {
                CallAction("Interact", IAT.SecondEnd);
            }

            // Runs whichever branch matched, so CurrentKey is freed even when no action was
            // called.
            StopRoutine();
        }
    }

    void ListenPick()
    {
        if (!CanPick) return;
        // The press starts ListenRoutine. The phase sent on release depends on how far that
        // coroutine has got.
        if (Input.GetButtonDown("PickUp") && CurrentKey == null)
        {
            CurrentKey = "PickUp";
            StartCoroutine("ListenRoutine");
        }

        if (Input.GetButtonUp("PickUp") && CurrentKey == "PickUp")
        {
            CallAction("PickUp", HoldComplete ? IAT.Complete : (SecondActionStarted ? IAT.Cancel : IAT.First));
            StopRoutine();
        }
    }
    void ListenCarry()
    {
        if (!CanCarry) return;
        if (Input.GetButtonDown("Carry") && CurrentKey == null)
        {
            CurrentKey = "Carry";
            _isKeyboard = true;
            StartCoroutine("ListenRoutine");
        }
        
        if (Input.GetButtonUp("Carry") && CurrentKey == "Carry") 
        {
            CallAction("Carry", HoldComplete ? IAT.Complete : (SecondActionStarted ? IAT.Cancel : IAT.First));
            StopRoutine();
            _isKeyboard = false;
        }
        
        // The Sell axis is a second way into the same gesture. A positive value starts a Carry
        // hold like the button does, and a negative value shows the indicator panel. Both end when
        // the axis returns to 0.
        if (Input.GetAxis("Sell") != 0 && CurrentKey == null)
        {
            if (Input.GetAxis("Sell") > 0)
            {
                _isKeyboard = false;
                CurrentKey = "Carry";
                StartCoroutine("ListenRoutine");
            }
            else
            {
                CurrentKey = "ShowIndicator";
                if (Singleton<UIManager>.Instance != null)
                {
                    Singleton<UIManager>.Instance.IndicatorOn = true;
                    Singleton<UIManager>.Instance.SwitchIndicatorPanel(true);
                }
            }
        }
        
        // Skipped while the keyboard Carry button owns the gesture. Otherwise an axis at 0 ends an
        // axis-started Carry or hides the indicator.
        if (Input.GetAxis("Sell") == 0 && !_isKeyboard)
        {
            if(CurrentKey == "Carry")
            {
                CallAction("Carry", HoldComplete ? IAT.Complete : (SecondActionStarted ? IAT.Cancel : IAT.First));
                StopRoutine();
            }
            else if (CurrentKey == "ShowIndicator")
            {
                if (Singleton<UIManager>.Instance != null)
                {
                    Singleton<UIManager>.Instance.IndicatorOn = false;
                    Singleton<UIManager>.Instance.SwitchIndicatorPanel(false);
                }
                CurrentKey = null;
            }
        }
    }
    
    IEnumerator CheckControllers()
    {
        var control = true;
        while (control)
        {
            var gamepad = Input.GetJoystickNames();

            // GamePadConnected flips only when the joystick count crosses between zero and
            // non-zero.
            if (!GamePadConnected)
            {
                if (gamepad.Length > 0)
                {
                    GamePadConnected = true;
                }
            }
            else
            {
                if (gamepad.Length == 0)
                {
                    GamePadConnected = false;
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Started by name so that StopRoutine can stop it by the same string. If the key is released
    /// before a wait ends, StopRoutine stops the coroutine and the later steps never run.
    /// </summary>
    IEnumerator ListenRoutine()
    {
        IsListening = true;
        yield return new WaitForSeconds(SecondActionStartTime);
        SecondActionStarted = true;
        // CurrentKey is Carry or PickUp here, and CallAction turns this into SellActionStarted or
        // UpgradeActionStarted on the CharacterControl field.
        CallAction(CurrentKey, IAT.SecondStart);
        yield return new WaitForSeconds(SecondActionCallTime);
        HoldComplete = true;
    }

    /// <summary>
    /// Resets the whole gesture state, which frees CurrentKey for the next press. The D-pad assigns
    /// also call it by name through Invoke.
    /// </summary>
    void StopRoutine()
    {
        StopCoroutine("ListenRoutine");
        IsListening = false;
        SecondActionStarted = false;
        HoldComplete = false;
        CurrentKey = null;
    }

    /// <summary>
    /// Only the combinations with a branch below call anything. Carry and PickUp handle First,
    /// SecondStart and Cancel, Interact handles First and SecondEnd, and Rotate handles First. Any
    /// other key or phase, IAT.Complete included, returns without a call.
    /// </summary>
    public void CallAction(string key, IAT type)
    {
        if(key == "Carry")
        {
            if (type == IAT.First)
            {
                CharacterControl.CH.RequestCarryOrDrop();
                return;
            }

            if (type == IAT.SecondStart)
            {
                CharacterControl.SellActionStarted();
                
                return;
            }
            
            if (type == IAT.Cancel)
            {
                CharacterControl.CH.RequestCancelSell();
                return;
            }
        }
        else if (key == "PickUp")
        {
            if (type == IAT.First)
            {
                CharacterControl.CH.RequestPutOrPickUpItem();
                return;
            }

            if (type == IAT.SecondStart)
            {
                CharacterControl.UpgradeActionStarted();
                return;
            }
            
            if (type == IAT.Cancel)
            {
                CharacterControl.CH.RequestCancelUpgrade();
                return;
            }
        }
        else if (key == "Interact")
        {
            if (type == IAT.First)
            {
                CharacterControl.CH.RequestInteraction();
                return;
            }

            if (type == IAT.SecondEnd)
            {
                CharacterControl.CH.RequestEndInteraction();
                return;
            }
            
        }
        else if (key == "Rotate")
        {
            if (type == IAT.First)
            {
                CharacterControl.CH.RequestRotate();
            }
        }
    }
}
