using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A castle object or production good: its declaration in the game scenario (per-level upgrades,
/// recipe, rules) and, for goods, the runtime state a copy carries while it is stored or held.
/// Goods are keyed by AssetId in castle storage.
/// </summary>
[Serializable]
public class XItem
{
    public XItemTypes Type;
    public string AssetId;
    public int Team;
    /// <summary>
    /// Upgrade level for a castle object; resource level (Bronze = 0 ... Diamond = 3) for a good.
    /// </summary>
    public int Level;
    public ProductionGoodState CurrentState;
    public string ResourceName;
    /// <summary>
    /// Name decision gates use to pick the objects they change.
    /// </summary>
    public string ObjectKey;
    /// <summary>
    /// True for a good that is stored and carried; false for a placed castle object. Decides the
    /// prefab folder.
    /// </summary>
    public bool IsProductionGood;
    /// <summary>
    /// The roles that may use this object.
    /// </summary>
    public List<PlayerType> ControlledBy = new List<PlayerType>();
    /// <summary>
    /// Indexed by level.
    /// </summary>
    public List<XItemUpgrades> Upgrades = new List<XItemUpgrades>();
    public CastleObjectProcess Process = new CastleObjectProcess();
    /// <summary>
    /// Indexed by level: the goods the object refuses at that level.
    /// </summary>
    public List<XBlockedObjects> BlockedObjects = new List<XBlockedObjects>();
    public List<XItemSlot> Slots = new List<XItemSlot>();
    public XItemSlot CurrentSlot;
    public XUI UI = new XUI();
    public IndicatorType IndicatorType;
    public int MaxAllowedCount;
    public float SellMultiplier;
    public bool CanTakeEverything;
    public bool ForceShownIndicator;
    public bool HasProcess;
    public bool IsBurnable;
    public bool IsCleanable;
    public bool IsDestroyable;
    public bool IsInfinite;
    public bool IsInteractable;
    public bool IsMoveable;
    public bool IsNonfunctional;
    public bool IsPickable;
    public bool IsPurchasable;
    public bool IsUpgradeable;
    public bool IsWeapon;
    public bool RequiresSpace;

    public bool CheckControl(PlayerType type)
    {
        return ControlledBy != null && ControlledBy.Contains(type);
    }

    /// <summary>
    /// A copy with its own AssetId, so it can be stored next to the original. Upgrades and slots
    /// are copied too, since per-team prices are written into the copy's upgrades.
    /// </summary>
    public XItem Clone()
    {
        var clone = (XItem)MemberwiseClone();
        clone.AssetId = Guid.NewGuid().ToString();
        clone.Upgrades = Upgrades?.Select(x => x.Clone()).ToList();
        clone.Slots = Slots?.Select(x => x.Clone()).ToList();
        return clone;
    }

    /// <summary>
    /// Makes sure there is one slot for each place the current level holds; slots given in the
    /// scenario are kept.
    /// </summary>
    public void CreateSlots()
    {
        if (Slots == null)
        {
            Slots = new List<XItemSlot>();
        }

        var capacity = Upgrades != null && Level >= 0 && Level < Upgrades.Count ? Upgrades[Level].Capacity : 0;
        while (Slots.Count < capacity)
        {
            Slots.Add(new XItemSlot { Position = new Position(), Rotation = new Position() });
        }
    }

    /// <summary>
    /// Changes the stored good's state and level and has the clients rebuild its visual. Writing
    /// the entry again marks the synced storage changed.
    /// </summary>
    public void UpdateState(ProductionGoodState state, CastleObject co, int level)
    {
        CurrentState = state;
        Level = level;

        if (co == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(AssetId) && co.StoredObjects.ContainsKey(AssetId))
        {
            co.StoredObjects[AssetId] = this;
        }

        co.UpdateProductionObject(new List<XItem> { this });
    }

    /// <summary>
    /// Prefab path in the local player's theme: a good's look follows its state, e.g.
    /// "Themes/Viking/Prefabs/ProductionGoods/Sword_2" for a Ready sword; an object's look follows
    /// its level, e.g. "Themes/Viking/Prefabs/CastleObjects/Oven_1".
    /// </summary>
    public string ResourceFullPath()
    {
        var theme = Singleton<CPlayerHelper>.Instance?.Player?.CurrentTheme ?? "Default";
        if (IsProductionGood)
        {
            return "Themes/" + theme + "/Prefabs/ProductionGoods/" + ResourceName + "_" + (int)CurrentState;
        }

        return "Themes/" + theme + "/Prefabs/CastleObjects/" + ResourceName + "_" + Level;
    }
}
