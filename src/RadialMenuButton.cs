/*
 * One radial menu button that grows when hovered. Maximize(true) scales it by 1.1. For a button
 * without a submenu, it shows the available layer when funds suffice and IsMaxedOut is false, and
 * the unavailable layer otherwise. Maximize(false) returns the button to scale 1 and hides both
 * layers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class RadialMenuButton : MonoBehaviour
{
    public XItemTypes Type;
    public bool SufficientFunds;
    public bool hasSubMenu;
    public GameObject SubMenuPrefab;
    public bool IsMaxedOut = false;
    public bool IsHovered;

    [SerializeField]
    private GameObject availableLayer;
    [SerializeField]
    private GameObject unavailableLayer;

    public void Init()
    {
        this.DisableImages();
    }

    public void SetBuyable(bool isMaxed)
    {
        // Only records the maxed state; the layers change on the next hover.
        this.IsMaxedOut = isMaxed;
    }

    public void SetImage(bool isAvailable) 
    {
        availableLayer?.SetActive(isAvailable);
        unavailableLayer?.SetActive(!isAvailable);
    }

    public void DisableImages()
    {
        availableLayer?.SetActive(false);
        unavailableLayer?.SetActive(false);
    }

    public void Maximize(bool isHovered)
    {
        Vector3 size = Vector2.one;
        IsHovered = isHovered;

        if(isHovered) 
        {
            size = Vector2.one * 1.1f;
            if(!hasSubMenu)
            {
                SetImage(!IsMaxedOut && SufficientFunds);
            }
        }
        else 
        {
            this.DisableImages();
        }

        this.transform.localScale = size;
    }
}
