using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One settings tab button; isClicked keeps Display and Hide from running twice for the same panel.
/// </summary>
public class SettingsItem : MonoBehaviour
{
    public ItemType Type;
    public UIWindow Panel;

    private SettingsWindow _window;
    public Button Button;

    private bool isClicked;
    public float textSize;
    public void SetDefaults()
    {
        _window = GetComponentInParent<SettingsWindow>();
        Button = GetComponent<Button>();
        // The font size is read after Button is fetched, as the lookup needs it.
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
        // Items without a panel or button are ignored on click.
        if (Panel == null || Button == null)
            return;
        if (!isClicked)
        {
            Button.image.color = Button.colors.pressedColor;
            isClicked = true;
            Panel.Display();
        }
    }

    public void OnRemoveItemClick()
    {
        if (isClicked)
        {
            isClicked = false;
            Button.image.color = Button.colors.normalColor;
            Panel.Hide();
        }
    }
}
