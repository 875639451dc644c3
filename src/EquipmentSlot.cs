using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon of one piece of equipment the soldier at the wear slot still needs. The "next" soldier's
/// card shows its icons bigger.
/// </summary>
public class EquipmentSlot : MonoBehaviour
{
    [SerializeField] private Image _icon;

    public void Init(XItemTypes type)
    {
        if (_icon == null)
        {
            _icon = GetComponentInChildren<Image>();
        }

        if (_icon != null)
        {
            _icon.sprite = Resources.Load<Sprite>("2D/Icons/" + type);
        }
    }

    /// <summary>
    /// Same factor as the card's own rects (1.5).
    /// </summary>
    public void GetBigger()
    {
        transform.localScale = transform.localScale * 1.5f;
    }
}
