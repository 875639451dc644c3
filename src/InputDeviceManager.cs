/*
 * Keeps gamepad and joystick UI navigation in step with the game's windows. It tracks whether a
 * controller is attached, holds the current controller selection in _primaryButton, and pushes it
 * into the EventSystem at the end of the frame through SelectionRoutine. Init must be called to
 * subscribe to device changes, window show and hide events, cursor clicks and the PlayerInput
 * Navigate, Click and Cancel actions; OnDisable and OnDestroy remove them. Navigation first passes
 * through per-screen routing in HandleSettingsExeptions, then falls back to window defaults and
 * UISelectable backups. Showing a window blocks the character, hiding one frees it, and Cancel
 * closes the current window or an expanded dropdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Extensions;

/// <summary>
/// Unity itself calls only Update, OnDisable and OnDestroy here. Every subscription therefore
/// depends on an outside call to Init, and nothing resubscribes on enable, so Init must be called
/// again after a disable.
/// </summary>
public class InputDeviceManager : Singleton<InputDeviceManager>
{
    /// <summary>
    /// The selection this manager considers current for controller use. SelectNew is the path that
    /// keeps it and the EventSystem's selection in agreement; most routing asks this object for its
    /// backups.
    /// </summary>
    [SerializeField] private UISelectable _primaryButton;
    public EventSystem _eventSystem;
    /// <summary>
    /// Gate for all controller behaviour. It is set by InitialDeviceCheck and then updated only by
    /// OnDeviceChanged, so navigation, click handling and window selection do nothing while it is
    /// false.
    /// </summary>
    public bool _isGamepadConnected = false;
    CustomCursor _cursor;
    public Action OnDeviceChange;
    public PlayerInput PlayerInput;
    public UISelectable ReadyButton;

    /// <summary>
    /// Inverted from the block state in BlockPlayer: true once a window hides and the character is
    /// freed, which makes OnControllerNavigation ignore input. It stays at its last value when no
    /// CharacterControl exists.
    /// </summary>
    bool IsPlayerInControl;
    public bool IsInit;
    public bool IsDisabled;

    /// <summary>
    /// The PlayerInput is looked up again on every call, so unsubscribing acts on whatever instance
    /// exists at that moment. With no PlayerInput in the scene, both subscribing and unsubscribing
    /// silently do nothing.
    /// </summary>
    void HandlePlayerInput(bool isSubscribe)
    {
        PlayerInput = FindObjectOfType<PlayerInput>();
        if (PlayerInput == null) return;

        if (isSubscribe)
        {
            PlayerInput.actions["Navigate"].performed += OnControllerNavigation;
            PlayerInput.actions["Click"].performed += OnClickSelected;
            PlayerInput.actions["Cancel"].performed += OnCancel;
        } else
        {
            PlayerInput.actions["Navigate"].performed -= OnControllerNavigation;
            PlayerInput.actions["Click"].performed -= OnClickSelected;
            PlayerInput.actions["Cancel"].performed -= OnCancel;
        }
    }

    void OnCancel(InputAction.CallbackContext ctx)
    {
        Minimize();
    }

    void InitialDeviceCheck()
    {
        // A single attached gamepad or joystick of either kind is enough to turn controller mode
        // on at startup.
        _isGamepadConnected = InputSystem.GetDevice<Gamepad>() != null || InputSystem.GetDevice<Joystick>() != null;
        // Runs after the flag is computed so the cursor starts in the matching mode. It is skipped
        // when no cursor has been assigned.
        _cursor?.Init(_isGamepadConnected);
    }

    void EnableControllerSupport()
    {
    }

    #region Default Methods

    public void Init()
    {
        // The device check comes before any subscription, so the initial flag is in place before
        // the first device, window or navigation event arrives.
        InitialDeviceCheck();
        InputSystem.onDeviceChange += OnDeviceChanged;
        UIWindow.OnWindowDisplayed += OnDisplayWindow;
        UIWindow.OnWindowHidden += OnHideWindow;
        CustomCursor.OnClicked += RemoveControllerSelection;
        // The EventSystem is captured before the selection branches below because
        // SelectionRoutine, GetSelection and later selections all read this field.
        _eventSystem = EventSystem.current;

        // Startup selection prefers the EventSystem's configured first-selected object; only when
        // none is set does it fall back to the current window's default button. With no
        // EventSystem at all, no initial selection is made.
        if (_eventSystem != null && _eventSystem.firstSelectedGameObject != null)
        {
            _primaryButton = _eventSystem.firstSelectedGameObject.GetComponent<UISelectable>();
            _primaryButton.Select();
        } else if (_eventSystem != null && _eventSystem.firstSelectedGameObject == null)
        {
            _primaryButton = GetCurrentWindow()?.DefaultButton;
            _primaryButton?.Select();
        }
        // Input actions are hooked last, after a primary button may already exist, and IsInit
        // flips only once everything above has run.
        HandlePlayerInput(true);
        IsInit = true;
    }

    void OnDisable()
    {
        // Removing a delegate that was never added is a no-op in C#, so disabling before Init has
        // run does no harm.
        InputSystem.onDeviceChange -= OnDeviceChanged;
        UIWindow.OnWindowDisplayed -= OnDisplayWindow;
        UIWindow.OnWindowHidden -= OnHideWindow;
        CustomCursor.OnClicked -= RemoveControllerSelection;
        HandlePlayerInput(false);
    }

    #endregion

    #region Selection Methods

    void OnControllerNavigation(InputAction.CallbackContext ctx)
    {
        // The && binds tighter than ||, so this returns when no controller is attached, when the
        // character has control, or when a lobby exists and is matchmaking.
        if (!_isGamepadConnected || IsPlayerInControl || LobbyScene.Instance != null && LobbyScene.Instance.IsMatchmaking)
            return;

        UIWindow window = GetCurrentWindow();
        // In a lobby settings window, only the frame the stick or d-pad is first pressed is
        // handled. Repeated performed callbacks while it is held are dropped, so one push moves
        // exactly one step.
        if(window != null && window.TryGetComponent<SettingsWindow>(out SettingsWindow _settings) &&
              LobbyUIManager.Instance != null && !ctx.action.WasPressedThisFrame() ) 
        {
            return;
        }


        // Hand-written routing gets first say. When it has already moved the selection, the
        // generic handling below must not run or it would override that move.
        if (HandleSettingsExeptions(ctx)) return;

        // Reads what the EventSystem currently has selected, which may differ from _primaryButton
        // if selection moved by other means.
        UISelectable selection = GetSelection();
                
        // A selection with no usable Button is treated as no selection, so a fresh one is chosen
        // through FindSelectable.
        if (selection == null || selection.Button == null)
        {
            selection = OnNullSelection();
            SelectNew(selection);
        }
        else if (selection.IsDisabled())
        {
            // The direction is read from the Navigate action itself. A disabled target is skipped
            // by asking _primaryButton for its backup in that direction.
            selection = OnDisabledSelection(PlayerInput.actions["Navigate"].ReadValue<Vector2>());
            SelectNew(selection);

        }
        else if (_primaryButton != selection) SelectNew(selection);
    }

    void OnClickSelected(InputAction.CallbackContext ctx)
    {
        UISelectable selection = _primaryButton;

        // Acts on the release frame only, so one press-and-release triggers the redirect once.
        if (!_isGamepadConnected || !ctx.action.WasReleasedThisFrame() || selection == null) return;

        // A dropdown is re-pushed into the EventSystem through Reselect, which clears and restores
        // the selection one frame later. A redirect below can still follow.
        if (selection.GetComponent<UIDropdown>() != null)
        {
            Reselect();
        } 

        if (selection.ButtonToRedirect != null)
        {
            // A redirect target that carries DisableButton is only reachable once a lobby exists
            // and reports ready; otherwise the click does not move the selection.
            if(selection.ButtonToRedirect.TryGetComponent(out DisableButton btn))
            {
                if(LobbyScene.Instance == null || !LobbyScene.Instance.IsReady)
                {
                    return;
                }
            }

            SelectNew(selection.ButtonToRedirect);
        }
    }

    void OnDisplayWindow(UIWindow window)
    {
        // The character is blocked before any early return, so opening a window freezes the player
        // even when no controller is attached.
        CheckPlayerControl(true);
        if (window == null || !_isGamepadConnected) return;        
        // Occlusion flags are refreshed before a selection is chosen, marking everything outside
        // the newly current window.
        SetOcclusions();

        if (DisplayWindowExceptions())
        {
            CheckPlayerControl(true);
            return;
        }

        // A newly shown window receives the same choice as a null selection: the current primary
        // button if it belongs to this window, else the window's default.
        SelectNew(FindSelectable());
    }

    void OnHideWindow(UIWindow window)
    {
        // Hiding unblocks the character first. Occlusion and reselection then run only with a
        // controller and when either UI manager exists.
        CheckPlayerControl(false);
        if (!_isGamepadConnected || (UIManager.Instance == null && LobbyUIManager.Instance == null)) return; 
        SetOcclusions();
        SelectOnHide();

    }

    UISelectable OnNullSelection()
    {
        return FindSelectable();
    }

    UISelectable OnDisabledSelection(Vector2 direction)
    {        
        return GetNewSelection(direction);
    }

    /// <summary>
    /// Priority order is the primary button if it already lives in the current window, then the
    /// window's DefaultButton, then the primary button's backup. Example: primary in a closed
    /// popup, and the revealed window has no default, so the popup button's GetBackup result is
    /// chosen. It returns null if all three are missing.
    /// </summary>
    UISelectable FindSelectable()
    {
        var w = GetCurrentWindow();

        if (_primaryButton != null && _primaryButton.Window == GetCurrentWindow())
        {
            return _primaryButton;
        }

        var defaultButton = w?.DefaultButton;

        if (defaultButton == null && _primaryButton != null)
        {
            defaultButton = _primaryButton.GetBackup();
        }

        return defaultButton;
    }

    /// <summary>
    /// Unlike FindSelectable, this keeps the primary button whenever the window has no default,
    /// without checking which window the primary button belongs to.
    /// </summary>
    UISelectable GetDefaultButton()
    {
        var defaultButton = GetCurrentWindow()?.DefaultButton;

        if (defaultButton == null) return _primaryButton;

        return defaultButton;
    }

    /// <summary>
    /// Returns the primary button's backup for the given direction.
    /// </summary>
    public UISelectable GetNewSelection(Vector2 direction)
    {
        UISelectable backup = null;
        if (backup == null || backup.IsDisabled())
        {
            backup = _primaryButton.GetBackup(direction);
        }

        return backup;
    }

    /// <summary>
    /// Rejects null and objects without a UISelectable. Any pending SelectionRoutine is stopped
    /// before a new one starts, so only the latest request reaches the EventSystem at the end of
    /// the frame.
    /// </summary>
    public void SelectNew(UISelectable button)
    {
        if (button == null || button.GetComponent<UISelectable>() == null) return;
        try
        {
            StopCoroutine("SelectionRoutine");            
            StartCoroutine("SelectionRoutine", button.gameObject);

            // The old primary is deselected before the field is replaced so its visual state is
            // released. The new one is selected right away even though the EventSystem catches up
            // only at the end of the frame.
            _primaryButton?.Deselect();
            _primaryButton = button;
            _primaryButton.Select();
        }
        catch {}
    }

    public void Reselect()
    {
        if (_primaryButton == null || _primaryButton.GetComponent<UISelectable>() == null) return;
        // StopCoroutine with a string only stops coroutines started with that same string, which
        // is why every start of SelectionRoutine here also uses the string form.
        StopCoroutine("SelectionRoutine");
        StartCoroutine("SelectionRoutine", _primaryButton.gameObject);
    }

    /// <summary>
    /// The EventSystem ignores a request to select the object that is already selected. Clearing to
    /// null first and re-setting after the frame makes the target receive a fresh select, even when
    /// it is the same object.
    /// </summary>
    IEnumerator SelectionRoutine(GameObject go)
    {
        _eventSystem.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        _eventSystem.SetSelectedGameObject(go);
    }

    /// <summary>
    /// Clears the EventSystem selection without restoring one; it is used when leaving controller
    /// mode.
    /// </summary>
    IEnumerator NullSelectionRoutine()
    {
        _eventSystem.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Returning to the lobby's base window always lands on ReadyButton, regardless of what was
    /// selected before the window opened.
    /// </summary>
    void SelectOnHide()
    {
        if (LobbyUIManager.Instance != null && GetCurrentWindow() == LobbyUIManager.Instance.BaseWindow)
        {
            SelectNew(ReadyButton);
            return;
        }
        SelectNew(FindSelectable());
    }

    #endregion

    #region Utils


    public UISelectable GetSelection()
    {
        // The GetComponent lookup runs twice: once to check that the component exists and once to
        // return it. Null is returned whenever there is no EventSystem, no selected object, or the
        // selected object has no UISelectable.
        if (_eventSystem != null &&
            _eventSystem.currentSelectedGameObject != null &&
            _eventSystem.currentSelectedGameObject.GetComponent<UISelectable>() != null)
        {
            return _eventSystem.currentSelectedGameObject.GetComponent<UISelectable>();
        }
        return null;
    }

    public UIWindow GetCurrentWindow()
    {
        // LobbyUIManager takes precedence over UIManager when both exist.
        if(LobbyUIManager.Instance != null)
        {
            return LobbyUIManager.Instance.GetCurrentWindow();
        }
        else if (UIManager.Instance != null)
        {
            return UIManager.Instance.GetCurrentWindow();
        }
        // Fallback without either manager: FindObjectsOfType returns an empty array rather than
        // null when nothing is found, and FirstOrDefault then yields null.
        var uiWindows = FindObjectsOfType<UIWindow>();
        if(uiWindows == null)
        {
            return null;
        }

        // Sorting uses each window's index among its own siblings, so windows under different
        // parents are compared by their local indexes only. OrderBy is stable, so ties keep the
        // order returned by FindObjectsOfType.
        var orders = uiWindows.OrderBy(x => x.transform.GetSiblingIndex());
        
        if (orders == null)
        {
            return null;
        }

        return orders.FirstOrDefault();
    }


    #endregion

    #region Device Management

    /// <summary>
    /// Maps Input System device events onto the single controller flag. Every non-null device
    /// event, including kinds not listed below, ends by raising OnDeviceChange.
    /// </summary>
    void OnDeviceChanged(InputDevice device, InputDeviceChange change)
    {
        if (device == null) return;

        switch (change)
        {
            case InputDeviceChange.Added:
            case InputDeviceChange.Enabled:
            case InputDeviceChange.Reconnected:
            case InputDeviceChange.ConfigurationChanged:
                // When any other device, such as a keyboard or mouse, is added or re-enabled, the
                // controller highlight is cleared while the flag stays as it is.
                if (device is Gamepad || device is Joystick)
                {
                    _isGamepadConnected = true;
                }
                else
                {
                    RemoveControllerSelection();
                }
                break;

            case InputDeviceChange.Removed:
            case InputDeviceChange.Disabled:
            case InputDeviceChange.Disconnected:
                // Losing one gamepad or joystick clears the flag.
                if (device is Gamepad || device is Joystick)
                {
                    _isGamepadConnected = false;
                } 
                break;
        }
        OnDeviceChange?.Invoke();
    }

    /// <summary>
    /// Only acts in controller mode. Both routines are stopped first so a pending SelectionRoutine
    /// cannot restore a selection after the EventSystem has been cleared.
    /// </summary>
    public void RemoveControllerSelection()
    {
        if (_isGamepadConnected)
        {
            if (_primaryButton != null) _primaryButton.Deselect();
            StopCoroutine("SelectionRoutine");
            StopCoroutine("NullSelectionRoutine");

            StartCoroutine("NullSelectionRoutine");

        }
    }

    #endregion

    #region Button Management

    void SetOcclusions()
    {
        // Only active, interactable selectables with a Button are considered; inactive or
        // non-interactable ones keep whatever IsOccluded value they had.
        List<UISelectable> selectables = FindObjectsOfType<UISelectable>().ToList().Where
            (x => x.gameObject.activeInHierarchy && x.Button != null && x.Button.interactable).ToList();

        UIWindow window = GetCurrentWindow();
        
        // Without a current window the flags are left untouched rather than all cleared.
        if (window == null) return;

        // Anything whose Window is not the current one counts as background and is occluded.
        // Everything remaining is marked visible, so together the two lists cover every considered
        // selectable.
        List<UISelectable> BGselectables = selectables.Where(x => x.Window != window).ToList();

        BGselectables.ForEach(x => x.IsOccluded = true);

        List<UISelectable> FGselectables = selectables.Where(x => !BGselectables.Contains(x)).ToList();
        FGselectables.ForEach(x => x.IsOccluded = false);
    }

    #endregion

    #region Input Player

    private void Update()
    {
        // Polled every frame, separately from the PlayerInput callbacks.
        ListenChooseMode();
    }

    void ListenChooseMode()
    {
        var window = GetCurrentWindow();
        // Mode switching is only listened for while the lobby's base window is the current window.
        if(LobbyUIManager.Instance == null || GetCurrentWindow().GetInstanceID() != LobbyUIManager.Instance.BaseWindow.GetInstanceID())
        {
            return;
        }

        // Reads the legacy Input Manager axis. A positive value steps to the next mode, a negative
        // value to the previous, and zero does nothing.
        if(Input.GetAxis("ChooseGameMode") > 0 && !LobbyUIManager.Instance.IsChoosingMode)
        {
            StopCoroutine("ChooseRoutine");
            StartCoroutine("ChooseRoutine", true);            
        } else if(Input.GetAxis("ChooseGameMode") < 0 && !LobbyUIManager.Instance.IsChoosingMode)
        {
            StopCoroutine("ChooseRoutine");
            StartCoroutine("ChooseRoutine", false);
        }
    }

    /// <summary>
    /// IsChoosingMode acts as a 0.2 second lockout that ListenChooseMode checks. Holding the axis
    /// therefore steps about once every 0.2 seconds instead of every frame.
    /// </summary>
    public IEnumerator ChooseRoutine(bool isNext)
    {
        LobbyUIManager.Instance.ChooseGameMode(isNext);
        LobbyUIManager.Instance.IsChoosingMode = true;
        yield return new WaitForSeconds(.2f);
        LobbyUIManager.Instance.IsChoosingMode = false;
    }

    /// <summary>
    /// Routing for the row of settings tabs, ordered General, Video, Audio, Controls. Right and
    /// left move along the row, and Controls going right or up reaches the settings window's exit
    /// button. Directions are compared exactly, so a diagonal like (0.7, 0.7) matches no case and
    /// falls to the GetBackup branch.
    /// </summary>
    bool HandleSettingsItemExceptions(InputAction.CallbackContext ctx, SettingsItem item)
    {
        bool HasExeption = false;

        Vector2 moveDirection = ctx.action.ReadValue<Vector2>();

        var items = FindObjectsOfType<SettingsItem>().ToList();

        ItemType selectedItemType = item.Type;

        // Outside the lobby nothing is rerouted, and false lets the generic navigation run.
        if (LobbyUIManager.Instance == null) return false;

        if(moveDirection != Vector2.zero)
        {
            if (item.Type == ItemType.General)
            {
                if (moveDirection == Vector2.right)
                {
                    selectedItemType = ItemType.Video;
                    SelectSettingsItem(items, selectedItemType);

                    HasExeption = true;

                    return HasExeption;
                }

                // Down from General only enters the first dropdown when the General panel is
                // active. Otherwise the result stays false and generic navigation handles the
                // move.
                if (moveDirection == Vector2.down)
                {
                    if (items.FirstOrDefault(x => x.Type == ItemType.General).Panel.isActiveAndEnabled)
                    {
                        SelectNew(items.FirstOrDefault(x => x.Type == ItemType.General).Panel.GetComponentInChildren<UIDropdown>());
                        HasExeption = true;
                    }                    
                }
                else
                {
                    var elem = _primaryButton.GetBackup(moveDirection);
                    SelectNew(elem);
                    HasExeption = true;
                }                
            }

            if(item.Type == ItemType.Video)
            {
                if (moveDirection == Vector2.right)
                {
                    selectedItemType = ItemType.Audio;
                    SelectSettingsItem(items, selectedItemType);

                    HasExeption = true;
                }
                else if (moveDirection == Vector2.left)
                {
                    selectedItemType = ItemType.General;
                    SelectSettingsItem(items, selectedItemType);

                    HasExeption = true;
                } else if(moveDirection == Vector2.down)
                {
                    SelectNew(_primaryButton.GetBackup(moveDirection));
                    HasExeption= true;
                }
                else
                {
                    var elem = _primaryButton.GetBackup(moveDirection);
                    SelectNew(elem);
                    HasExeption = true;
                }
            }

            if(item.Type == ItemType.Audio)
            {
                if (moveDirection == Vector2.right)
                {
                    selectedItemType = ItemType.Controls;
                    SelectSettingsItem(items, selectedItemType);

                    HasExeption = true;
                }
                else if (moveDirection == Vector2.left)
                {
                    selectedItemType = ItemType.Video;
                    SelectSettingsItem(items, selectedItemType);

                    HasExeption = true;
                }
                else
                {
                    var elem = _primaryButton.GetBackup(moveDirection);
                    SelectNew(elem);
                    HasExeption = true;
                }
            }

            if(item.Type == ItemType.Controls)
            {
                if (moveDirection == Vector2.left)
                {
                    selectedItemType = ItemType.Audio;
                    SelectSettingsItem(items, selectedItemType);

                    HasExeption = true;
                }
                else if(moveDirection == Vector2.right || moveDirection == Vector2.up)
                {
                    // Looks up the exit button on the first SettingsWindow found in the scene.
                    UISelectable elem = FindObjectOfType<SettingsWindow>().ExitButton;

                    SelectNew(elem);
                    HasExeption = true;
                }
                else
                {
                    var elem = _primaryButton.GetBackup(moveDirection);
                    SelectNew(elem);
                    HasExeption = true;
                }
            }
        }
        return HasExeption;
    }

    /// <summary>
    /// Selects the UISelectable on the first settings tab of the requested type.
    /// </summary>
    void SelectSettingsItem(List<SettingsItem> items, ItemType itemType)
    {
        UISelectable item = items.FirstOrDefault(x => x.Type == itemType).GetComponent<UISelectable>();
        SelectNew(item);
    }

    bool DisplayWindowExceptions()
    {
        bool HasExceptions = false;
        UISelectable defaultButton = GetCurrentWindow().DefaultButton;

        if (defaultButton == null)
            return HasExceptions;

        defaultButton.IsDisabled();

        return HasExceptions;
    }

    /// <summary>
    /// Per-screen navigation overrides. A true result tells OnControllerNavigation that the
    /// selection was already handled. The lobby section is an if/else chain keyed on what the
    /// primary button is; the UIManager section after it runs independently, so both can apply in
    /// one call.
    /// </summary>
    bool HandleSettingsExeptions(InputAction.CallbackContext ctx)
    {
        bool HasExeption = false;
        Vector2 moveDirection = ctx.action.ReadValue<Vector2>();

        if (_primaryButton == null) return HasExeption;
        
        if (LobbyUIManager.Instance != null)
        {
            #region LobbyItemSelectionsFix
            // A tab in the settings row is handled entirely by HandleSettingsItemExceptions, and
            // its answer is returned as is.
            if (_primaryButton.TryGetComponent(out SettingsItem item))
            {
                HasExeption = HandleSettingsItemExceptions(ctx, item);

                return HasExeption;
            }


            // Down from the settings exit button goes back to the General tab, and left goes to
            // the Controls tab.
            if (FindObjectOfType<SettingsWindow>()?.ExitButton == _primaryButton)
            {
                if(moveDirection == Vector2.down)
                {
                    var elem = FindObjectsOfType<SettingsItem>().FirstOrDefault(x => x.Type == ItemType.General).GetComponent<UISelectable>();
                    SelectNew(elem);
                    HasExeption = true;
                }

                if (moveDirection == Vector2.left)
                {
                    var elem = FindObjectsOfType<SettingsItem>().FirstOrDefault(x => x.Type == ItemType.Controls).GetComponent<UISelectable>();
                    SelectNew(elem);
                    HasExeption = true;
                }
            }


            // Costume inspector routing. Home moving down, only while the first image is shown,
            // jumps to the window's ExitButton.
            if (_primaryButton.Window.TryGetComponent(out CostumeInspectorWindow inspector))
            {
                if (StringCompare(_primaryButton.name, "Home") && moveDirection == Vector2.down && inspector.displayedImageIndex == 0)
                {
                    var elem = _primaryButton.Window.GetComponentsInChildren<UISelectable>().FirstOrDefault(x => StringCompare(x.name, "ExitButton"));
                    SelectNew(elem);
                    HasExeption = true;
                }

                // Any call that is not on a press frame is reported as handled here, which
                // swallows held-stick repeats anywhere in an inspector window. The Home check
                // above still runs first.
                if (!ctx.action.WasPressedThisFrame())
                    return true;

                if (StringCompare(_primaryButton.name, "ExitButton"))
                {
                    // With at most one inspection item, right from the exit button leaves the
                    // inspector for the sibling BuyFFCButton found under the window's parent; up
                    // reaches that button whatever the item count.
                    if(moveDirection == Vector2.right && inspector._inspectionItems.Count <= 1)
                    {
                        var elem = _primaryButton.Window.transform.parent.GetComponentsInChildren<UISelectable>().FirstOrDefault(x => StringCompare(x.name, "BuyFFCButton"));
                        SelectNew(elem);
                        HasExeption = true;
                    }

                    if (moveDirection == Vector2.left && inspector.displayedImageIndex == 0 && inspector._inspectionItems.Count <= 1)
                    {
                        var elem = _primaryButton.Window.transform.parent.GetComponentsInChildren<UISelectable>().FirstOrDefault(x => StringCompare(x.name, "Home"));
                        SelectNew(elem);
                        HasExeption = true;
                    }

                    if(moveDirection == Vector2.up)
                    {
                        var elem = _primaryButton.Window.transform.parent.GetComponentsInChildren<UISelectable>().FirstOrDefault(x => StringCompare(x.name, "BuyFFCButton"));
                        SelectNew(elem);
                        HasExeption = true;
                    }
                }
            } else if(_primaryButton.GetComponentInParent<MarketWindow>() != null)
            {
                // Market routing: BuyFFCButton left goes to Home, and Home right goes back to
                // BuyFFCButton. Home down goes to the last CostumeItem returned by
                // FindObjectsOfType, and up from inside a costume item uses the backup.
                MarketWindow market = _primaryButton.GetComponentInParent<MarketWindow>();
                if (StringCompare(_primaryButton.name, "BuyFFCButton") && moveDirection == Vector2.left)
                {
                    var elem = market.transform.GetComponentsInChildren<UISelectable>().ToList().FirstOrDefault(x => StringCompare(x.name, "Home"));
                    SelectNew(elem);
                    HasExeption = true;
                }

                if (StringCompare(_primaryButton.name, "Home"))
                {
                    if (moveDirection == Vector2.right)
                    {
                        market.transform.GetComponentsInChildren<UISelectable>().ToList().FirstOrDefault(x => StringCompare(x.name, "BuyFFCButton")).TryGetComponent(out UISelectable elem);
                        SelectNew(elem);
                        HasExeption = true;
                    }
                    if(moveDirection == Vector2.down)
                    {
                        var elem = FindObjectsOfType<CostumeItem>().ToList().Last().GetComponentInChildren<UISelectable>();
                        SelectNew(elem);
                        HasExeption = true;
                    }
                }

                if(_primaryButton.GetComponentInParent<CostumeItem>() && moveDirection == Vector2.up)
                {
                    var elem = _primaryButton.GetBackup(moveDirection);

                    SelectNew(elem);
                    HasExeption = true;
                }
                
            } else if (_primaryButton.TryGetComponent(out QualityToggle quality) && LobbyUIManager.Instance != null)
            {  
                // Quality toggles move stepwise by name, LowQ to MedQ to HiQ with right and back
                // with left. Down reaches the fullscreen toggle and up reaches the Audio tab's
                // button.
                if(moveDirection == Vector2.right)
                {
                    if (StringCompare(_primaryButton.name, "MedQ"))
                    {
                        var qt = FindObjectsOfType<QualityToggle>().FirstOrDefault(x => StringCompare(x.name, "HiQ"));
                        if (qt != null)
                        {
                            SelectNew(qt.GetComponent<UISelectable>());
                            HasExeption = true;
                        }
                    }
                    if (StringCompare(_primaryButton.name, "LowQ"))
                    {
                        var qt = FindObjectsOfType<QualityToggle>().FirstOrDefault(x => StringCompare(x.name, "MedQ"));
                        if (qt != null)
                        {
                            SelectNew(qt.GetComponent<UISelectable>());
                            HasExeption = true;
                        }
                    }
                }

                if (moveDirection == Vector2.left)
                {
                    if (StringCompare(_primaryButton.name, "MedQ"))
                    {
                        var qt = FindObjectsOfType<QualityToggle>().FirstOrDefault(x => StringCompare(x.name, "LowQ"));
                        if (qt != null)
                        {
                            SelectNew(qt.GetComponent<UISelectable>());
                            HasExeption = true;
                        }
                    }
                    if (StringCompare(_primaryButton.name, "HiQ"))
                    {
                        var qt = FindObjectsOfType<QualityToggle>().FirstOrDefault(x => StringCompare(x.name, "MedQ"));
                        if (qt != null)
                        {
                            SelectNew(qt.GetComponent<UISelectable>());
                            HasExeption = true;
                        }
                    }
                }

                if (moveDirection == Vector2.down)
                {
                    var elem = FindObjectsOfType<Toggle>().FirstOrDefault(x => StringCompare(x.name, "FullscreenToggle"));
                    if (elem != null)
                    {
                        SelectNew(elem.GetComponent<UISelectable>());
                        HasExeption = true;
                    }
                }

                if(moveDirection == Vector2.up)
                {
                    var elem = FindObjectsOfType<SettingsItem>().FirstOrDefault(x => x.Type == ItemType.Audio).Button;
                    if(elem != null)
                    {
                        SelectNew(elem.GetComponent<UISelectable>());
                        HasExeption = true;
                    }
                }
            } else if (_primaryButton.GetComponent<Toggle>())
            {
                // Moving up from this named toggle jumps to the dropdown whose parent is
                // LanguageSettings.
                if (StringCompare(_primaryButton.name, "ConnectTwitchToggle") && moveDirection == Vector2.up)
                {
                    var elem = FindObjectsOfType<UIDropdown>().FirstOrDefault(x => StringCompare(x.transform.parent.name, "LanguageSettings"));
                    if (elem != null)
                    {
                        SelectNew(elem);
                        HasExeption = true;
                    }
                }

                // The fullscreen toggle sits between the quality toggles above and the resolution
                // dropdown below.
                if (StringCompare(_primaryButton.name, "FullscreenToggle"))
                {
                    if (moveDirection == Vector2.down)
                    {
                        var elem = FindObjectsOfType<UIDropdown>().FirstOrDefault(x => StringCompare(x.transform.parent.name, "ResolutionSettings"));
                        if (elem != null)
                        {
                            SelectNew(elem);
                            HasExeption = true;
                        }
                    }

                    if (moveDirection == Vector2.up)
                    {
                        var elem = FindObjectsOfType<QualityToggle>().First().GetComponent<UISelectable>();
                        if (elem != null)
                        {
                            SelectNew(elem);
                            HasExeption = true;
                        }
                    }
                }
            } else if (_primaryButton.TryGetComponent(out Slider slider))
            {
                // Vertical moves off a slider use its backup, so left and right stay free to
                // change the slider's value.
                if(moveDirection == Vector2.down || moveDirection == Vector2.up)
                {
                    var selection = _primaryButton.GetBackup(moveDirection);
                    if (selection != null)
                    {
                        SelectNew(selection);
                        HasExeption = true;
                    }
                }
            }
            else if (_primaryButton.TryGetComponent(out UIDropdown dropdown))
            {
                // Routing applies only while the dropdown is closed; an expanded list keeps its
                // own navigation.
                if(dropdown.IsExpanded() == false)
                {
                    if (FindObjectOfType<GeneralPanel>() != null && FindObjectOfType<GeneralPanel>().isActiveAndEnabled)
                    {
                        if (moveDirection == Vector2.up)
                        {
                            var elem = FindObjectsOfType<SettingsItem>().FirstOrDefault(x => x.Type == ItemType.General).GetComponent<UISelectable>();
                            SelectNew(elem);
                            HasExeption = true;
                        }

                        // Down from a dropdown on the active General panel is consumed without
                        // moving, which keeps selection from leaving the panel downward.
                        if (moveDirection == Vector2.down)
                        {
                            HasExeption = true;
                        }
                    }
                
                    if (FindObjectOfType<VideoSettings>() != null && FindObjectOfType<VideoSettings>().isActiveAndEnabled)
                    {
                        if(moveDirection == Vector2.up)
                        {
                            var elem = FindObjectsOfType<Toggle>().FirstOrDefault(x => StringCompare(x.name, "FullscreenToggle")).GetComponent<UISelectable>();
                            SelectNew(elem);
                            HasExeption = true;
                        }
                    }
                }
            }
            #endregion
        } 

        // Outside the lobby, down from the slider whose parent is AudioSlider2 goes to the audio
        // panel's child named RetunButton, and down from a quality toggle goes to the fullscreen
        // toggle.
        if(UIManager.Instance != null)
        {
            if(_primaryButton.TryGetComponent(out Slider audioSlider) && StringCompare(audioSlider.transform.parent.name, "AudioSlider2") && moveDirection == Vector2.down)
            {
                var audioPanel = audioSlider.GetComponentInParent<AudioPanel>();
                if(audioPanel != null)
                {
                    var defaultBtn = audioPanel.transform.Find("RetunButton");
                    if(defaultBtn != null)
                    {
                        SelectNew(defaultBtn.GetComponent<UISelectable>());
                        HasExeption = true;
                    }
                }
            }

            if(_primaryButton.TryGetComponent(out QualityToggle qt) && moveDirection == Vector2.down)
            {
                var elem = FindObjectsOfType<Toggle>().FirstOrDefault(x => StringCompare(x.name, "FullscreenToggle"))?.GetComponent<UISelectable>();
                if (elem != null)
                {
                    SelectNew(elem);
                    HasExeption = true;
                }
            }
        }

        return HasExeption;
    }

    public void CheckPlayerControl(bool isWindowDisplayed)
    {
        // Only the first CharacterControl found is affected; with none, neither the player nor
        // IsPlayerInControl changes.
        CharacterControl player = FindObjectOfType<CharacterControl>();
        if(player != null)
        {
            BlockPlayer(isWindowDisplayed, player);
        }
    }

    public void BlockPlayer(bool isBlocked, CharacterControl player)
    {
        if (player == null)
            return;

        // The three flags move together: a blocked character is busy, InputHelper stops assigning,
        // and navigation becomes active.
        player.Busy = isBlocked;
        Singleton<InputHelper>.Instance.CanAssign = !isBlocked;
        IsPlayerInControl = !isBlocked;
    }

    /// <summary>
    /// Cancel handling, in priority order. Matchmaking ignores it, an expanded dropdown is closed
    /// first and consumes the press, and panels with their own Minimize handle themselves. The main
    /// menu, top panel and bottom panel are never hidden; any other current window is hidden.
    /// </summary>
    void Minimize()
    {
        if (LobbyScene.Instance != null && LobbyScene.Instance.IsMatchmaking)
            return;

        var window = GetCurrentWindow();

        // Only the first expanded dropdown found is closed per press.
        UIDropdown dropdown = FindObjectsOfType<UIDropdown>().ToList().FirstOrDefault(x => x.IsExpanded());
        if (dropdown != null)
        {
            dropdown.Hide();
            return;
        }

        #region TEMPFIX - MINIMIZE
        if (window == null)
            return;

        if (window.GetComponentInParent<PrivateGamePanel>() != null)
        {
            window.GetComponentInParent<PrivateGamePanel>().Minimize();
            return;
        }

        if(window.GetComponentInParent<SettingsWindow>() != null)
        {
            window.GetComponentInParent<SettingsWindow>().Minimize();
            return;
        }

        if (window.GetComponent<MainMenu>() != null || window.GetComponent<TopPanel>() != null || window.GetComponent<BottomPanel>() != null)
        {
            return;
        }
        #endregion

        window.Hide();
    }

    #endregion


    /// <summary>
    /// Repeats the OnDisable cleanup for the case where the object is destroyed; the second removal
    /// of each delegate is a no-op.
    /// </summary>
    private void OnDestroy()
    {
        HandlePlayerInput(false);
        InputSystem.onDeviceChange -= OnDeviceChanged;
        UIWindow.OnWindowDisplayed -= OnDisplayWindow;
        UIWindow.OnWindowHidden -= OnHideWindow;
        CustomCursor.OnClicked -= RemoveControllerSelection;
    }
}
