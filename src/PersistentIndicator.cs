/*
 * Keeps a text label pinned over a castle object. Init stores the owner, sets the text and places
 * the label once. After that, on each frame where the owner forces the indicator, Update sends the
 * owner's item object a count and re-places the label: the siege weapon count for a siege weapon
 * owner, the stored object count otherwise.
 */
using UnityEngine;
using TMPro;
using Mirror;
using DG.Tweening;

public class PersistentIndicator : MonoBehaviour
{
    public CastleObject owner;
    public TextMeshProUGUI ContentText;

    public void Init(CastleObject o, string text)
    {
        owner = o;
        ContentText.text = text;
        SetPlace();
    }

    public void SetText(int val)
    {
        ContentText.text = val.ToString();
    }

    private void SetPlace()
    {
        if (owner != null && this.gameObject != null && this != null && this.transform != null)
        {
            transform.position = JallaRia.Utils.GetWorldPositionForUIObject(owner.gameObject, owner.uiPosition, -10f, 80f);
        }
    }

    private void Update() 
    {
        if (owner == null || owner.ItemObj == null)
            return;

        if (owner.ForceShownIndicator)
        {
            if (owner.Type == XItemTypes.SiegeWeapon) 
            {
                owner.ItemObj.UpdateIndicator(owner.SiegeWeaponCount);
            }
            else
            {
                owner.ItemObj.UpdateIndicator(owner.StoredObjects.Count);
            }
            
            SetPlace();
        }
        
    }
}
