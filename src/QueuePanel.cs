/*
 * Keeps a row of SoldierPanel cards in arrival order. Awake registers the first instance as
 * Instance and loads the card prefab. AddToQueue appends a card and plays a sound, and Equip
 * passes an item to the head card and removes that card once it needs nothing more. After each add
 * or removal, the new head is marked next in line.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;

public class QueuePanel : MonoBehaviour
{
    public List<SoldierPanel> soldierPanels = new List<SoldierPanel>();
    public static QueuePanel Instance;
    private GameObject _soldierPanel;
    AudioSource _uiSFXSource;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        _soldierPanel = Resources.Load("Shared/Ui/SoldierPanel") as GameObject;
    }

    public void AddToQueue(UnitTypes type, bool wrong = false)
    {
        SoldierPanel soldierPanel = Instantiate(_soldierPanel, transform).GetComponent<SoldierPanel>();
        soldierPanels.Add(soldierPanel);
        soldierPanel.Init(type, wrong);
        UpdateNext();
        AudioManager.Instance.PlayUISFX(AudioKey.AddSoldierToQueue);
    }

    void UpdateNext()
    {
        var head = soldierPanels.FirstOrDefault();
        if(head)
        {
            head.NextInLine();
        }
    }

    public void RemoveFromQueue()
    {
        var head = soldierPanels.FirstOrDefault();
        if (head)
        {
            Destroy(head.gameObject);
            soldierPanels.Remove(head);
        }
        UpdateNext();
    }
    public void Equip(XItemTypes type)
    {
        var head = soldierPanels.FirstOrDefault();
        if (head)
        {
            head.OnEquipmentGiven(type);
            if (head.IsReady()) 
            {
                // A wrong-order card has no required items, so the first item given to it removes
                // it.
                RemoveFromQueue();
            }
        }
    }

}
