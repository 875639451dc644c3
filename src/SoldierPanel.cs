/*
 * One queued soldier card: a portrait plus one EquipmentSlot for each item the unit still needs.
 * Init picks the portrait and the required item list by unit type. It then either builds the slots
 * and keys them by item type, or, for a wrong order, builds none and shows the two wrong markers
 * instead. OnEquipmentGiven removes and destroys a matching slot, and IsReady becomes true once no
 * slots remain. NextInLine enlarges the card once when it reaches the head of the queue, and in
 * tutorial games a highlight slider pulses on Init.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

public class SoldierPanel : MonoBehaviour
{
    [SerializeField]
    private List<RectTransform> rects = new List<RectTransform>();
    private Dictionary<XItemTypes, EquipmentSlot> requiredEquipments = new Dictionary<XItemTypes, EquipmentSlot>();
    [SerializeField]
    private Transform EquipmentPanel;
    [SerializeField]
    private Image Portrait;
    [SerializeField]
    private Image PortraitFrame;
    [SerializeField]
    private Transform WrongImageLeft;
    [SerializeField]
    private Transform WrongImageRight;
    [SerializeField]
    private GameObject Highlight;
    [SerializeField]
    private GameObject equipmentSlot;

    private bool isNext = false;

    void Awake()
    {
    }

    public bool IsReady()
    {
        return requiredEquipments.Count == 0;
    }

    public void Init(UnitTypes type, bool wrong)
    {
        // This local list shadows the dictionary field of the same name; the field is reached
        // through this.
        List<XItemTypes> requiredEquipments = new List<XItemTypes>();

        if (CPlayerHelper.Instance.Game.GameType == GameTypes.Tutorial) 
        {
            Highlight.SetActive(true);
            SetHighlight();
        }
        else
        {
            Highlight.SetActive(false);
        }

        // Other unit types match no case, so the portrait stays unchanged and no items are
        // required.
        switch (type)
        {
            case UnitTypes.Infantry:
                var infantryPortraitSprite = Resources.Load<Sprite>("2D/Portraits/InfantryPortrait");
                Portrait.sprite = infantryPortraitSprite;
                requiredEquipments = GameScenario.Instance.Game.Infantry.RequiredEquipments;
                break;
            case UnitTypes.Archer:
                var archerPortraitSprite = Resources.Load<Sprite>("2D/Portraits/ArcherPortrait");
                Portrait.sprite = archerPortraitSprite;
                requiredEquipments = GameScenario.Instance.Game.Archer.RequiredEquipments;
                break;
            case UnitTypes.Cavalry:
                var cavalryPortraitSprite = Resources.Load<Sprite>("2D/Portraits/CavalryPortrait");
                Portrait.sprite = cavalryPortraitSprite;
                requiredEquipments = GameScenario.Instance.Game.Cavalary.RequiredEquipments;
                break;
        }

        // A wrong order builds no slots, so IsReady is true at once.
        if (!wrong)
        {
            for (int i = 0; i < requiredEquipments.Count; i++)
            {
                GameObject newGO = Instantiate(equipmentSlot, EquipmentPanel);
                newGO.GetComponent<EquipmentSlot>().Init(requiredEquipments[i]);
                // Dictionary.Add throws on a duplicate key, so a list that names one item twice
                // stops Init partway.
                this.requiredEquipments.Add(requiredEquipments[i], newGO.GetComponent<EquipmentSlot>());
            }
            WrongImageLeft.gameObject.SetActive(false);
            WrongImageRight.gameObject.SetActive(false);

            return;
        }
        WrongImageLeft.gameObject.SetActive(true);
        WrongImageRight.gameObject.SetActive(true);
    }
    /// <summary>
    /// Destroys the slot objects but keeps their dictionary entries, so IsReady is unaffected.
    /// </summary>
    public void Clean()
    {
        foreach (var item in GetComponentsInChildren<EquipmentSlot>().ToList())
        {
            Destroy(item.gameObject);
        }
    }

    void SetHighlight() 
    {
        Slider slider = Highlight.GetComponent<Slider>();
        // Fills the highlight over one second, then after two more seconds drains it over one
        // second.
        slider.DOValue(1, 1f).OnComplete(() => {
            slider.DOValue(0, 1f).SetDelay(2.0f);
        });
    }

    public void UpdatePanel()
    {
        WrongImageLeft.gameObject.SetActive(true);
        WrongImageRight.gameObject.SetActive(true);
        
        Image left = WrongImageLeft.GetComponent<Image>();
        Image right = WrongImageRight.GetComponent<Image>();

        // Fills the left marker over half a second, then the right marker over the next half
        // second.
        DOVirtual.Float(0, 1, 0.5f, (float f) => {
            left.fillAmount = f;
        }).OnComplete(() => {
            DOVirtual.Float(0, 1, 0.5f, (float f) => {
                right.fillAmount = f;
            });
    });

    }

    public void NextInLine()
    {
        // Without this guard, each call would scale the card by another 1.5.
        if (isNext)
        {
            return;
        }
        isNext = true;
        this.PortraitFrame.enabled = true;
        foreach (var rect in rects)
        {
            rect.localScale = rect.localScale * 1.5f;
        }
        foreach (var item in EquipmentPanel.GetComponentsInChildren<EquipmentSlot>().ToList())
        {
            item.GetBigger();
        }

    }

    public void OnEquipmentGiven(XItemTypes item)
    {
        // Items the card does not need, or has already been given, are ignored.
        if (requiredEquipments.ContainsKey(item))
        {
            EquipmentSlot slot = requiredEquipments[item];
            requiredEquipments.Remove(item);
            Destroy(slot.gameObject);
        }
    }
}
