/*
 * Selectable button that can be switched on or off, showing a custom sprite while disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableButton : UISelectable
{
    [SerializeField] private Sprite _disabledSprite;
    private SpriteState _defaultState;
    private SpriteState _disabledState;

    public override void Start()
    {
        base.Start();
        // Keeps the original sprite state and a copy with only the disabled sprite swapped.
        // Calling Enable before Start applies empty states.
        _defaultState = Button.spriteState;
        var disabledState = _defaultState;
        disabledState.disabledSprite = _disabledSprite;
        _disabledState = disabledState;
    }

    private void SetImage(bool isEnabled)
    {
        Button.spriteState = isEnabled ? _defaultState : _disabledState;
    }

    public void Enable(bool isOn)
    {
        Button.interactable = isOn;
        SetImage(isOn);
    }
}
