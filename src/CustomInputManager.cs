/*
 * Keeps named custom inputs and runs a timed hold for the current one: a coroutine waits the
 * action's start delay, fires its second-action callback, then waits the end delay before clearing
 * Key and marking the hold complete. UnlockCharacter clears the listening and hold flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages all the custom inputs
/// </summary>

public class CustomInputManager : Singleton<CustomInputManager>
{
    [SerializeField] private bool _isListening = false;
    [SerializeField] private bool _holdComplete = false;

    private CustomInput _currentAction;
    public Dictionary<string, CustomInput> _actions;
    private bool _secondActionStarted = false;

    public bool isGamePadConnected = false;

    public string Key = null;
    public bool Toggle = false;

    public override void Awake()
    {
        base.Awake();
        _actions = new Dictionary<string, CustomInput>();

        string[] joysticNames = Input.GetJoystickNames();
        // The joystick check runs only once, at wake.
        isGamePadConnected = joysticNames.Length > 0;
    }

    public void RegisterAction(CustomInput input){
        // Dictionary.Add throws on a duplicate ActionName, so each name can be registered once.
        _actions.Add(input.ActionName, input); 
    }

    private IEnumerator ListenRoutine()
    {
        this._isListening = true;
        this._holdComplete = false;
        this._secondActionStarted = false;

        // Both delays come from _currentAction, so it must be set before this routine starts.
        yield return new WaitForSeconds(this._currentAction.SecondActionStartTime);

        this._secondActionStarted = true;
        CallAction(_currentAction?.SecondActionOnStart);

        // The end delay counts from when the second action fires, so a start of 0.5 and an end of
        // 1.0 complete the hold 1.5 seconds after listening begins.
        yield return new WaitForSeconds(this._currentAction.SecondActionEndTime); 
        Key = null;
        this._holdComplete = true;
    }

    public void UnlockCharacter()
    {
        this._isListening = false;
        this._holdComplete = false;
    }

    private void CallAction(Action action)
    {
        
        if (action != null)
        {
            action();
        }
    }
}
