/*
 * Tracks the one GameObject the player is currently targeting and answers questions about it
 * through static methods on the singleton. Set stores the object and classifies it once into
 * ActiveObjectType. Each accessor searches the object and its parents for a component on every
 * call and caches the result in a private field. The helpers that read castle object properties
 * return a neutral default when no CastleObject is found.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class OH : Singleton<OH>
{
    /// <summary>
    /// Written only by Set, so it reflects the target's components at that moment. The accessors
    /// below look again on each call.
    /// </summary>
    public ActiveObjectTypes ActiveObjectType;
    
    CastleObject _activeCastleObject;
    /// <summary>
    /// Serialized so that the current target shows in the Inspector.
    /// </summary>
    [SerializeField]
    GameObject _activeGameObject;
    Item _activeItem;
    CastleWall _activeWall;
    Minion _activeMinion;
    Player _activePlayer;
    
    /// <summary>
    /// The priority is CastleObject, then Wall, then Minion, then Player, so an object holding both
    /// a CastleObject and a Player counts as CastleObject. Item is not part of the classification,
    /// so an object holding only an Item gets None.
    /// </summary>
    public static void Set(GameObject o)
    {
        Singleton<OH>.Instance._activeGameObject = o;
        
        if (ActiveCastleObject() != null)
        {
            Singleton<OH>.Instance.ActiveObjectType = ActiveObjectTypes.CastleObject;
        }
        else if (ActiveWall() != null)
        {
            Singleton<OH>.Instance.ActiveObjectType = ActiveObjectTypes.Wall;
        }
        else if (ActiveMinion() != null)
        {
            Singleton<OH>.Instance.ActiveObjectType = ActiveObjectTypes.Minion;
        }
        else if (ActivePlayer() != null)
        {
            Singleton<OH>.Instance.ActiveObjectType = ActiveObjectTypes.Player;
        }
        else
        {
            Singleton<OH>.Instance.ActiveObjectType = ActiveObjectTypes.None;
        }
    }
    
    public static CastleObject ActiveCastleObject()
    {
        // Unity's overloaded null check also covers a destroyed target, so a target destroyed
        // after Set returns null here.
        if (Singleton<OH>.Instance._activeGameObject == null)
        {
            return null;
        }

        // The parent search comes first, with the object's own GetComponent as the fallback. The
        // cached field is overwritten on every call.
        Singleton<OH>.Instance._activeCastleObject = Singleton<OH>.Instance._activeGameObject.GetComponentInParent<CastleObject>();

        if (Singleton<OH>.Instance._activeCastleObject == null)
        {
            Singleton<OH>.Instance._activeCastleObject = Singleton<OH>.Instance._activeGameObject.GetComponent<CastleObject>();
        }
        return Singleton<OH>.Instance._activeCastleObject;
    }
    
    public static Player ActivePlayer()
    {
        if (Singleton<OH>.Instance._activeGameObject == null)
        {
            return null;
        }

        Singleton<OH>.Instance._activePlayer = Singleton<OH>.Instance._activeGameObject.GetComponentInParent<Player>();
        
        if (Singleton<OH>.Instance._activePlayer == null)
        {
            Singleton<OH>.Instance._activePlayer = Singleton<OH>.Instance._activeGameObject.GetComponent<Player>();
        }
        return Singleton<OH>.Instance._activePlayer;
    }
    
    public static Item ActiveItem()
    {
        if (Singleton<OH>.Instance._activeGameObject == null)
        {
            return null;
        }

        Singleton<OH>.Instance._activeItem = Singleton<OH>.Instance._activeGameObject.GetComponentInParent<Item>();
        
        if (Singleton<OH>.Instance._activeItem == null)
        {
            Singleton<OH>.Instance._activeItem = Singleton<OH>.Instance._activeGameObject.GetComponent<Item>();
        }
        return Singleton<OH>.Instance._activeItem;
    }
    
    public static CastleWall ActiveWall()
    {
        if (Singleton<OH>.Instance._activeGameObject == null)
        {
            return null;
        }

        Singleton<OH>.Instance._activeWall = Singleton<OH>.Instance._activeGameObject.GetComponentInParent<CastleWall>();
        
        if (Singleton<OH>.Instance._activeWall == null)
        {
            Singleton<OH>.Instance._activeWall = Singleton<OH>.Instance._activeGameObject.GetComponent<CastleWall>();
        }
        return Singleton<OH>.Instance._activeWall;
    }
    
    public static Minion ActiveMinion()
    {
        if (Singleton<OH>.Instance._activeGameObject == null)
        {
            return null;
        }

        Singleton<OH>.Instance._activeMinion = Singleton<OH>.Instance._activeGameObject.GetComponentInParent<Minion>();
        
        if (Singleton<OH>.Instance._activeMinion == null)
        {
            Singleton<OH>.Instance._activeMinion = Singleton<OH>.Instance._activeGameObject.GetComponent<Minion>();
        }
        return Singleton<OH>.Instance._activeMinion;
    }
    
    /// <summary>
    /// These three checks go through the accessors again, so they can differ from ActiveType if the
    /// target's components changed since Set.
    /// </summary>
    public static bool IsMinion()
    {
        return ActiveMinion() != null;
    }
    
    public static bool IsPlayer()
    {
        return ActivePlayer() != null;
    }
    
    public static bool IsWall()
    {
        return ActiveWall() != null;
    }

    public static bool IsWorking()
    {
        var co = ActiveCastleObject();
        if (co == null)
        {
            return false;
        }

        return co.IsWorking;
    }
    
    public static bool IsMoveable()
    {
        var co = ActiveCastleObject();
        if (co == null)
        {
            return false;
        }

        return co.IsMoveable;
    }

    public static XItemTypes Type()
    {
        var co = ActiveCastleObject();
        if (co == null)
        {
            // Unsetted is returned when no castle object is targeted.
            return XItemTypes.Unsetted;
        }

        return co.Type;
    }

    public static string AssetId()
    {
        var co = ActiveCastleObject();
        if (co == null)
        {
            return null;
        }

        return co.AssetId;
    }

    public static void DestroySlider()
    {
        var co = ActiveCastleObject();
        // Does nothing when no castle object is targeted or when the castle object reports IsBusy.
        if (co == null) return;

        if (co.IsBusy) return;
        
        co.DestroySlider();
    }
    
    public static ActiveObjectTypes ActiveType()
    {
        return Singleton<OH>.Instance.ActiveObjectType;
    }

    public static void TriggerAnimation()
    {
        // Uses the Item lookup rather than ActiveObjectType, so it works on any target that holds
        // an Item, whatever Set classified it as.
        var target = ActiveItem();
        if (target == null)
        {
            return;
        }
        
        target.TriggerAnimation();
    }
}
