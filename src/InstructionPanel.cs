/*
 * Renders one tutorial instruction: localized body text, an optional localized label for the kind
 * of interaction, a button icon and a step counter. Init sets the body key and the counter and
 * hands the rest to SetButtonVisuals. SetButtonVisuals picks a gamepad sprite when any joystick
 * name is reported and a keyboard sprite otherwise. Sprites load from Resources through fixed
 * paths chosen in two switch tables, and interaction labels use fixed localization keys.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InstructionPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI interactionText;
    [SerializeField] private Image button;

    [SerializeField] private TextMeshProUGUI steps;
    
    
    public void Init(TutorialActions action,int totalSteps,int currentStep)
    {
        // Uses the first LocalizationContainer found on this object or its children, then asks
        // LocalizationHelper to refresh that container after the key change.
        var localizationHelper = GetComponentInChildren<LocalizationContainer>();
        localizationHelper.Key= action.ContentText;
        Singleton<LocalizationHelper>.Instance.RefreshObject(localizationHelper);
        
        SetButtonVisuals(action);

        // Both sides of the counter are shifted by one: currentStep 0 with totalSteps 4 shows
        // "1/5". When totalSteps is 0, the steps text keeps whatever it held before.
        if (totalSteps != 0)
        {
            steps.text = $"{currentStep+1}/{totalSteps+1}";
        }
    }
    public void SetButtonVisuals(TutorialActions action)
    {
        // With no interaction type the label is hidden. Otherwise the label's own
        // LocalizationContainer gets its key from GetButtonInteraction and is refreshed before the
        // label is enabled.
        if (action.ButtonInteractionType == TutorialActions.ButtonType.None)
        {
            interactionText.enabled = false;
        }
        else
        {
            var localizationHelper = interactionText.GetComponent<LocalizationContainer>();
            localizationHelper.Key = GetButtonInteraction(action.ButtonInteractionType);
            Singleton<LocalizationHelper>.Instance.RefreshObject(localizationHelper);
            interactionText.enabled = true;
        }

        // The keyboard setting alone decides whether any icon appears. None hides the image and
        // returns, even if a gamepad button is set and a controller is connected.
        if (action.ShownKeyboardButton == TutorialActions.ShownButtonKeyboard.None)
        {
            button.enabled = false;
            return;
        }

        // Any reported joystick name switches the icon to the gamepad table.
        if (Input.GetJoystickNames().Length > 0)
        {
            button.sprite = GetGamepadVisual(action.ShownGamepadButton);
        }
        else
        {
            button.sprite = GetKeyboardVisual(action.ShownKeyboardButton);
        }
        
        // The image is enabled after assignment, whichever sprite the lookup returned.
        button.enabled = true;
    }

    /// <summary>
    /// Maps each keyboard enum value to a file under 2D/Icons/ButtonIcons/. Digit values use the
    /// digit as the file name, e.g. Three loads 2D/Icons/ButtonIcons/3. A value with no case
    /// returns null.
    /// </summary>
    private Sprite GetKeyboardVisual(TutorialActions.ShownButtonKeyboard button)
    {
        Sprite sprite = null;

        switch (button)
        {
            case TutorialActions.ShownButtonKeyboard.B:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/B");
                break;
            
            case TutorialActions.ShownButtonKeyboard.P:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/P");
                break;
            
            case TutorialActions.ShownButtonKeyboard.Space:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/Space");
                break;
            case TutorialActions.ShownButtonKeyboard.O:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/O");
                break;
            case TutorialActions.ShownButtonKeyboard.One:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/1");
                break;
            case TutorialActions.ShownButtonKeyboard.Two:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/2");
                break;
            case TutorialActions.ShownButtonKeyboard.Three:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/3");
                break;
            case TutorialActions.ShownButtonKeyboard.Four:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/4");
                break;
            case TutorialActions.ShownButtonKeyboard.WASD:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/WASD");
                break;
            case TutorialActions.ShownButtonKeyboard.M:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/M");
                break;
            case TutorialActions.ShownButtonKeyboard.Arrows:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/Arrows");
                break;
            case TutorialActions.ShownButtonKeyboard.Tab:
                sprite = Resources.Load<Sprite>("2D/Icons/ButtonIcons/Tab");
                break;
        }

        return sprite;
    }

    /// <summary>
    /// Maps each gamepad enum value to a file under 2D/Icons/Gamepad/. Most file names match the
    /// enum, but D-pad files start lower-case (DPadUp loads dPadUp), the sticks load LS and RS, and
    /// Select loads Back. A value with no case returns null.
    /// </summary>
    private Sprite GetGamepadVisual(TutorialActions.ShownButtonGamePad button)
    {
        Sprite sprite = null;

        switch (button)
        {
            case TutorialActions.ShownButtonGamePad.A:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/A");
                break;
            
            case TutorialActions.ShownButtonGamePad.B:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/B");
                break;
            
            case TutorialActions.ShownButtonGamePad.X:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/X");
                break;
            case TutorialActions.ShownButtonGamePad.Y:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/Y");
                break;
            case TutorialActions.ShownButtonGamePad.DPadUp:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/dPadUp");
                break;
            case TutorialActions.ShownButtonGamePad.DPadDown:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/dPadDown");
                break;
            case TutorialActions.ShownButtonGamePad.DPadRight:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/dPadRight");
                break;
            case TutorialActions.ShownButtonGamePad.DPadLeft:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/dPadLeft");
                break;
            case TutorialActions.ShownButtonGamePad.LeftStick:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/LS");
                break;
            case TutorialActions.ShownButtonGamePad.RightStick:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/RS");
                break;
            case TutorialActions.ShownButtonGamePad.RT:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/RT");
                break;
            case TutorialActions.ShownButtonGamePad.LT:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/LT");
                break;
            case TutorialActions.ShownButtonGamePad.RB:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/RB");
                break;
            case TutorialActions.ShownButtonGamePad.LB:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/LB");
                break;
            case TutorialActions.ShownButtonGamePad.Start:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/Start");
                break;
            case TutorialActions.ShownButtonGamePad.Select:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/Back");
                break;
            case TutorialActions.ShownButtonGamePad.L3:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/L3");
                break;
            case TutorialActions.ShownButtonGamePad.R3:
                sprite = Resources.Load<Sprite>("2D/Icons/Gamepad/R3");
                break;
        }

        return sprite;
    }

    /// <summary>
    /// Returns the localization key for the interaction label. SetButtonVisuals never passes None,
    /// because it hides the label for that value before calling here.
    /// </summary>
    private string GetButtonInteraction(TutorialActions.ButtonType button)
    {
        string interaction = "";

        switch (button)
        {
            case TutorialActions.ButtonType.Hold:
                interaction = "key_426";
                break;
            
            case TutorialActions.ButtonType.Press:
                interaction = "key_425";
                break;
            
            case TutorialActions.ButtonType.Hint:
                interaction = "key_436";
                break;
        }

        return interaction;
    }
}
