/*
 * Marks a player panel as filled or empty. ChangeName sets the name, tints the background with the
 * local player's team color (blue for team 1, red for any other) and makes the portrait opaque. It
 * also shows the name, class and portrait objects. DisablePlayerPanel turns the background and
 * portrait half-transparent white but leaves those objects visible.
 */
using UnityEngine;
using TMPro;
using JallaRia;
using UnityEngine.UI;

public class PlayerPanel : MonoBehaviour
{
    public PlayerType type;
    [SerializeField]
    private TextMeshProUGUI _name, _class;
    [SerializeField]
    private Image portrait;

    public void ChangeName(string name)
    {
        this._name.text = name;
        FillBackground();
    }

    public void DisablePlayerPanel()
    {
        UnfillBackground();
    }

    private void SetTextActive(bool isActive)
    {
        this._class.gameObject.SetActive(isActive);
        this._name.gameObject.SetActive(isActive);
        this.portrait.gameObject.SetActive(isActive);
    }

    [ContextMenu("Fill")]
    void FillBackground()
    {
        // Unity's overloaded null check also catches a panel that has already been destroyed.
        if (this == null || this.gameObject == null)
        {
            return;
        }

        // The tint follows the local player's team, not the type field.
        int team = CPlayerHelper.Instance.Player.PlayerServerObject.Team;
        Image image = this.GetComponent<Image>();

        image.fillAmount = 1;
        if (team == 1)
        {
            image.color = new Color(0.27f, 0.5f, 0.81f, 1f);
        }
        else
        {
            image.color = new Color(0.81f, 0.27f, 0.3f, 1f);
        }
        this.portrait.color = new Color(1f, 1f, 1f, 1f);

        SetTextActive(true);
    }

    [ContextMenu("UnFill")]
    void UnfillBackground()
    {
        if (this == null || this.gameObject == null)
        {
            return;
        }
        Image image = this.GetComponent<Image>();

        image.fillAmount = 1f;
        image.color = new Color(1f, 1f, 1f, 0.5f);
        this.portrait.color = new Color(1f, 1f, 1f, 0.5f);
    }
}
