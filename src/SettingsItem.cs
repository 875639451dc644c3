/*
 * A single settings tab button. A click tints it pressed and shows its panel, and a reset hides
 * the panel and restores the normal tint. SetDefaults must run first to bind the Button and the
 * parent window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsItem : MonoBehaviour
{
    public ItemType Type;
    public UIWindow Panel;

    private SettingsWindow _window;
    public Button Button;

    private bool isClicked;
    private System.Collections.Generic.List<UIItem> _controls;
    public float textSize;
    public void SetDefaults()
    {
        _window = GetComponentInParent<SettingsWindow>();
        Button = GetComponent<Button>();
        textSize = GetButtonTextSize();
    }

    public float GetButtonTextSize()
    {
        return Button.GetComponentInChildren<TextMeshProUGUI>().fontSize;
    }

    public void SetButtonTextSize(float size)
    {
    }

    public void OnItemClicked()
    {
        // Without SetDefaults or an inspector-assigned Button, a click does nothing.
        if (Panel == null || Button == null)
            return;
        // While isClicked is set, repeat clicks are ignored until OnRemoveItemClick clears it.
        if (!isClicked)
        {
            Button.image.color = Button.colors.pressedColor;
            isClicked = true;
            Panel.Display();
            // The Controls page lists the game's keys, once, from the controls file.
            if (Type == ItemType.Controls)
                _controls ??= JSONParser.ParseDataToPrefab(System.IO.Path.Combine(Application.streamingAssetsPath, "Data/Controls.json"),
                    Resources.Load<GameObject>("Shared/Ui/MainMenu/ControlItem"), Panel.transform);
        }
    }

    public void OnRemoveItemClick()
    {
        // Hiding and recoloring happen only for an open tab, so resetting every item is harmless.
        if (isClicked)
        {
            isClicked = false;
            Button.image.color = Button.colors.normalColor;
            Panel.Hide();
        }
    }
}
