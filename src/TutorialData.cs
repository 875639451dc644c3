/*
 * Describes a scripted tutorial. TutorialMissions holds the ordered list of steps. Each
 * TutorialActions step names the player type, target object, interaction, hint text and offsets,
 * the buttons to show, an optional hack event and an OnComplete callback. Every field except
 * OnComplete is marked SerializeField, so Unity can store and edit it.
 */
using System;
using UnityEngine;
[Serializable]
public class TutorialMissions
{
    [SerializeField]
    public System.Collections.Generic.List<TutorialActions> TutorialOrder;
}
[Serializable]
public class TutorialActions
{
    [SerializeField]
    public string Title;
    [SerializeField]
    public PlayerType PlayerType;
    [SerializeField]
    public XItemTypes CastleObjectType;
    [SerializeField]
    public string CastleObjectId;
    [SerializeField]
    public InteractionType ActionType;
    [SerializeField]
    public UnitTypes UnitType;
    [SerializeField]
    public TutorialItem Item;
    [SerializeField]
    public string ContentText;
    [SerializeField]
    public Vector2 TextBoxOffset;
    [SerializeField]
    public TutorialSubject SubjectType;

    [SerializeField]
    public ShownButtonKeyboard ShownKeyboardButton;
    [SerializeField]
    public ShownButtonGamePad ShownGamepadButton;
    [SerializeField]
    public ButtonType ButtonInteractionType;
    [SerializeField]
    public HackAction HackType;
    [SerializeField]
    public HackOrders HackOrder;
    [SerializeField]
    public bool LockPlayer;
    [SerializeField]
    public Vector2 ArrowOffset;
    [SerializeField]
    public int GoToPreviousStep;
    [SerializeField]
    public TutorialItem NeededItem;
    [SerializeField]
    public bool NeedsHighlight;
    [SerializeField]
    public bool CheckSpecificItem;

    /// <summary>
    /// Unity does not serialize delegate fields, so this callback is only set from code at runtime.
    /// </summary>
    public Action OnComplete;
    /// <summary>
    /// These nested enums are the closed value sets for the step fields above.
    /// </summary>
    public enum TutorialSubject
    {
        CastleObject, Character, Minion, None, Wall, Trash
    }
    public enum HackOrders
    {
        Before, After
    }
    public enum ButtonType
    {
        None, Press, Hold, Hint
    }
    public enum ShownButtonGamePad
    {
        None, A, B, X, Y, DPadUp, DPadRight, DPadDown, DPadLeft, LeftStick, RightStick, LB,
        RB, LT, RT, Start, Select, L3, R3
    }
    public enum ShownButtonKeyboard
    {
        None, Space, B, P, O, One, Two, Three, Four, WASD, M, Arrows, Tab
    }
    public enum HackAction
    {
        None, BreakItem, SendEnemyMinion, UninteractPlayer, SendDecisionGate, ExtractItem, SwitchMapMode, DamageWalls
    }
}
/// <summary>
/// Item requirement expressed as an item type plus a production state; both Item and NeededItem use
/// it.
/// </summary>
[Serializable]
public class TutorialItem
{
    [SerializeField]
    public XItemTypes Type;
    [SerializeField]
    public ProductionGoodState State;
}
