/*
 * Shows a floating info box over a castle object. Init stores the Item and classifies it as a rack
 * or as trash. It reads the screen offset from the object's declaration and then fills in the
 * position, the text and, for racks, an icon. While the indicator panel is active, Update
 * repositions the box and rebuilds its text every frame, and the EndMove event also repositions
 * it. The text shows the level counted from one, the stored count against capacity for racks and
 * trash, and an upgrade cost unless the object is at its last upgrade entry.
 */
using JallaRia;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
	private TMPro.TextMeshProUGUI textMesh;
	[SerializeField] private Image iconImage;

	private Item item;
	private bool isRack;
	private bool isTrash;
    private Vector3 offset;

    public TMPro.TextMeshProUGUI UpgradeCost;
    private string _upgradeSubscription, _moveSubscription;
    
    private void Start()
    {
    _upgradeSubscription = EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.CastleObjectUpgradeCompleted, OnSourceUpdated);
	_moveSubscription = EventManager.SubscribeLocal<PlayerAction>(LocalActionTypes.EndMove, OnItemMoved);
    }

    private void OnDestroy()
    {
        if (EventManager.Instance != null)
        {
            EventManager.UnSubscribeLocal(_upgradeSubscription);
            EventManager.UnSubscribeLocal(_moveSubscription);
        }
    }

	/// <summary>
	/// In the tutorial game type, Init first fires an InfoPanel tutorial action carrying the
	/// object's asset id.
	/// </summary>
	public void Init(Item type)
	{
		if (Singleton<CPlayerHelper>.Instance.Game.GameType == GameTypes.Tutorial)
		{
			EventManager.FireLocal<TutorialAction>(InteractionType.InfoPanel,TutorialAction.Create(InteractionType.InfoPanel, type.CastleObj.AssetId));
		}
		
		// The true argument includes inactive children, so the label is found even while it is
		// hidden.
		textMesh = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
		item = type;
		iconImage.enabled = false;
		// Only these four rack types get the icon, and together with trash they get the
		// stored/capacity line.
		isRack = item.CastleObj.Type == XItemTypes.SwordRack || item.CastleObj.Type == XItemTypes.ArmorRack ||
		         item.CastleObj.Type == XItemTypes.ShieldRack || item.CastleObj.Type == XItemTypes.ArbaletRack;

		isTrash = item.CastleObj.Type == XItemTypes.Trash;
        SetOffset();
		UpdatePosition();
		UpdateText();

        if (isRack)
		{
			iconImage.enabled = true;
			UpdateIcon();
		}
	}

	private void Update()
	{
		if (!Singleton<SettingsHelper>.Instance.IndicatorPanel.activeSelf)
		{
			return;
		}

		UpdatePosition();
		UpdateText();
	}

    private void SetOffset()
    {
        var decleration = GameScenario.GetObjectDecleration(item.CastleObj.Type,item.CastleObj.Team);
        // Offsets come from the declaration for the object's type and team; z stays 0 when the
        // Vector2 is stored in the Vector3 field.
        offset = new Vector2(decleration.UI.OffsetX, decleration.UI.OffsetY);
    }
    
	private void OnSourceUpdated(PlayerAction action)
	{
		var ccplayer = CTeamHelper.GetPlayer(action.PlayerId);

		if (ccplayer == null)
		{
			return;
		}

		if (action.Co == null)
		{
			return;
		}
	}

	private void OnItemMoved(PlayerAction obj)
	{
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		if (item == null || item.CastleObj == null)
		{
			return;
		}

		transform.position = Utils.GetWorldPositionForUIObject(item.CastleObj.gameObject,
		        item.CastleObj.uiPosition,offset.x,offset.y);
	}
    
    private void UpdateIcon()
    {
	    var type = item.CastleObj.Type;
	    string typeStr = "";

	    switch (type)
	    {
		    case XItemTypes.ArbaletRack:
			    typeStr = "Arbalet";
			    break;
			    
			    case XItemTypes.SwordRack:
				    typeStr = "Sword";
				    break;
				    
				    case XItemTypes.ShieldRack:
					    typeStr = "Shield";
					    break;
					    
					    case XItemTypes.ArmorRack:
						    typeStr = "Armor";
						    break;
	    }
	    
	    var ore = CTeamHelper.GetCastleObject(Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team,XItemTypes.OreSource);
	    var level = ((XResourceTypes)ore.Level).ToString();
	   // The icon file is named after the rack kind, e.g. SwordRack loads 2D/Icons/Sword.
	   iconImage.sprite = Resources.Load<Sprite>("2D/Icons/"+typeStr);
    }

	private void UpdateText()
	{
		var castleObject = item.CastleObj;
		// Level is stored zero-based, so Level 0 displays as "Level: 1".
		var level = castleObject.Level+1;

		var text = "Level: " + level + "\n";

		if (isRack || isTrash)
		{
			// E.g. a rack at Level 0 holding 3 items with capacity 5 shows "Level: 1" and then "3
			// / 5" on the next line.
			text += item.CastleObj.StoredObjects.Count+" / "+castleObject.Capacity;
		}

		textMesh.text = text;
		var decleration =  GameScenario.GetObjectDecleration(castleObject.Type, castleObject.Team);
		// The displayed cost is the Upgrades entry indexed by the object's current level.
		var cost = decleration.Upgrades[castleObject.Level].UpgradeCost;

		// With three entries, Level 0 or 1 shows that entry's cost and Level 2, the last, hides
		// the cost box; a single entry always hides it. Toggling the parent hides the whole cost
		// container, not just the text.
		if (decleration.Upgrades.Count > 1)
		{
			if ((decleration.Upgrades.Count - 1) == castleObject.Level)
			{
				UpgradeCost.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				UpgradeCost.transform.parent.gameObject.SetActive(true);
				UpgradeCost.text = cost.ToString();
			}
		}
		else
		{
			UpgradeCost.transform.parent.gameObject.SetActive(false);
		}
	}
}
