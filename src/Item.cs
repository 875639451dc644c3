/*
 * Base for castle objects placed on a cell grid, covering placement, carrying, rotation, UI and
 * sound. SetRotation picks the facing, swaps Width and Height when the axis changes and rebuilds
 * the pivot list. SnapToCell maps those pivots to grid cells and moves the marker, and PlaceObject
 * frees the old cells, fills the new ones and moves the object. A carry runs CarryObject, then
 * MoveDummy and RotateItem on a stripped copy, then ends with GetDropped or a cancel that destroys
 * the copy. Subclasses override the virtual interaction hooks, several of which are empty here.
 */
using DG.Tweening;
using JallaRia;
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Item : NetworkBehaviour
{
    public CastleObject CastleObj;
    public FacingTowards LastOrientation;
    public int Width;
    public int Height;
    public ItemAnimator ItemAnimator;
    public Material[] mats;
    public MeshRenderer[] meshes;
    public List<CastleObjectSlot> Slots;
    /// <summary>
    /// These are the cells this item fills now; PlaceObject replaces the list, and OnItemSold and
    /// ClearCells empty them.
    /// </summary>
    public List<Cell> _currentCells = new List<Cell>();

    /// <summary>
    /// Holds the last value given to UpdateIndicator; starting at -1 makes the first call with 0 or
    /// more update the text.
    /// </summary>
    private int _oldValue = -1;

    public Action<ProductionGood> OnItemPut;
    public Action<ProductionGood> OnItemEmpty;

    public Player Carrier;
    protected GridFloor Floor;
    protected List<Vector3> _segmentPivots;
    protected Castle Castle;
    protected CharacterControl _interactorCC;
    private Vector3 _offset;
    private List<Cell> onHoveredCells;
    private FacingTowards _currentOrientation;

    /// <summary>
    /// Extra yaw added by RotateItem during a carry, in steps of 90 from 0 to 270; CarryObject
    /// resets it.
    /// </summary>
    private float diffRot;

    /// <summary>
    /// SnapToCell sets this when every hovered cell exists, and GetDropped sets it from the
    /// occupancy check.
    /// </summary>
    private bool canBePlaced;

    private InfoPanel _panel;
    public GameObject ActiveDummy;

    AudioSource activeSource;

    PersistentIndicator Indicator;

    private Tween _tween;

    public Transform _particleTransform;

    private bool isShaking = false;

    protected ParticleSystem _burnParticle;

    public virtual void Awake()
    {
        // The CastleObject sits on this object or a parent; most methods here read its Type, Team
        // and transform.
        CastleObj = GetComponentInParent<CastleObject>();
        ItemAnimator = GetComponent<ItemAnimator>();
    }

    // Use this for initialization
    public virtual void Start()
    {

    }

    public void SetCarrier(Player player)
    {
        Carrier = player;
    }

    public virtual void Init(Castle castle)
    {
        Castle = castle;
        // A DisposeLever on Team2 is mirrored by negating its local x scale.
        if (CastleObj.Type == XItemTypes.DisposeLever && CastleObj.Team == TeamEnum.Team2) transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);

        Floor = castle.GridFloor;

        // The offset must be set before SetRotation, because GetPivots adds it to every pivot.
        _offset = Utils.GetItemOffset(Width, Height);
        if ((CastleObj.IsMoveable || CastleObj.RequiresSpace) && Floor != null)
        {
            // The current yaw sets the facing, may swap Width and Height, and builds
            // _segmentPivots, which SnapToCell needs.
            SetRotation(CastleObj.transform.rotation.eulerAngles.y);
            SnapToCell();
            // Places without an occupancy check; a failed snap (a missing cell) places nothing.
            if (canBePlaced) PlaceObject(onHoveredCells);
        }
    }

    public void CloseIndicator()
    {
        if (Indicator != null) Indicator.gameObject.SetActive(false);
    }

    public void UpdateIndicator(int value)
    {
        // Only a changed value reaches the indicator. Values at or below zero show as 0, but the
        // raw value is stored, so -3 followed by -5 calls SetText(0) twice.
        if (_oldValue != value)
        {
            _oldValue = value;
            if (value > 0)
            {
                if (Indicator != null) Indicator.SetText(value);
            }
            else
            {
                if (Indicator != null) Indicator.SetText(0);
            }
        }
    }

    /// <summary>
    /// Does the same setup as Init without mirroring, snapping or placing, so a bought item gets
    /// pivots but claims no cells.
    /// </summary>
    private void SetDefaultsForBuy(Castle castle)
    {
        this.Castle = castle;
        Floor = castle.GridFloor;

        _offset = Utils.GetItemOffset(Width, Height);
        SetRotation(CastleObj.transform.rotation.eulerAngles.y);
    }

    public virtual void MakeTemp(Castle castle)
    {
        SetDefaultsForBuy(castle);
    }

    public void UpdateSlots()
    {
        Slots = GetComponentsInChildren<CastleObjectSlot>().ToList();
    }

    public void Upgrade()
    {
        ItemAnimator = GetComponent<ItemAnimator>();
        ItemAnimator.AnimateUpgrade();

    }

    public void CreatePanel()
    {
        // Destroys any earlier panel, so repeated calls keep a single InfoPanel.
        if (_panel)
        {
            Destroy(_panel.gameObject);
        }
        // Only ovens get the persistent indicator, seeded with the count of stored objects.
        if (CastleObj.Type == XItemTypes.Oven)
        {
            var g = Instantiate(Resources.Load("Shared/Ui/PersistentIndicator") as GameObject, Singleton<SettingsHelper>.Instance.PersistentPanel.transform);

            PersistentIndicator p = g.GetComponent<PersistentIndicator>();
            Indicator = p;
            p.Init(CastleObj, CastleObj.StoredObjects.Count().ToString());
        }

        // The panels are parented under shared UI containers, not under this item, so OnDestroy
        // has to remove them explicitly.
        GameObject _panelObject = Instantiate(Resources.Load("Shared/Ui/InfoPanel") as GameObject, Singleton<SettingsHelper>.Instance.IndicatorPanel.transform);
        _panel = _panelObject.GetComponent<InfoPanel>();
        _panel.Init(this);
    }

    protected List<Vector3> GetPivots()
    {
        List<Vector3> pivots = new List<Vector3>();

        // Builds one pivot per cell, Width by Height, around the item. With Width 3, Height 2 and
        // CellSize 1, minX is 1 and maxX is 2, so x runs -1, 0, 1. minZ and maxZ are both 1, so z
        // runs -1, 0. That gives six pivots, each shifted by _offset.
        int minX = (int)((float)Width / 2) * Singleton<SettingsHelper>.Instance.CellSize;
        int minZ = (int)((float)Height / 2) * Singleton<SettingsHelper>.Instance.CellSize;
        int maxX = Mathf.CeilToInt((float)Width / 2) * Singleton<SettingsHelper>.Instance.CellSize;
        int maxZ = Mathf.CeilToInt((float)Height / 2) * Singleton<SettingsHelper>.Instance.CellSize;
        for (int x = -minX; x < maxX; x += Singleton<SettingsHelper>.Instance.CellSize)
        {
            for (int z = -minZ; z < maxZ; z += Singleton<SettingsHelper>.Instance.CellSize)
            {
                // The y value is always 0, so every pivot lies on the floor plane.
                pivots.Add(new Vector3(x + _offset.x, 0, z + _offset.z));
            }
        }
        return pivots;
    }

    public void CarryObject()
    {
        // A new carry starts with no extra rotation relative to the placed object.
        diffRot = 0;
        CreateDummy();
    }

    public bool CheckCellAvailability(List<Cell> cells)
    {
        // An empty list counts as available; the first blocked cell ends the check with false.
        foreach (var cell in cells)
        {
            if (!Floor.Grid.IsCellAvailable(cell, this))
            {
                return false;
            }
        }
        return true;
    }

    public virtual void SnapToCell()
    {
        GameObject marker;
        // While carrying, the dummy is snapped; otherwise the real object is moved.
        if (ActiveDummy)
        {
            marker = ActiveDummy;
        }
        else
        {
            marker = CastleObj.gameObject;
        }
        onHoveredCells = Floor.Grid.GetNearestCell(_segmentPivots, marker.transform.position, Castle.Team);
        foreach (var cell in onHoveredCells)
        {
            // A null entry means some pivot has no cell; the marker then stays where it is.
            if (cell == null)
            {
                canBePlaced = false;
                return;
            }
        }
        canBePlaced = true;

        // Sets the origin so the first pivot lands on the first cell's centre, at y 0. With a cell
        // centre of (5, 0, 7) and a first pivot of (-1, 0, -1), the marker goes to (6, 0, 8).
        Vector3 newPos = new Vector3(onHoveredCells[0].Center.x - _segmentPivots[0].x, 0, onHoveredCells[0].Center.z - _segmentPivots[0].z);

        marker.transform.position = newPos;
    }

    public void GetDropped(out bool isSuccess)
    {
        // Occupancy is checked again at drop time, rather than relying on the tint that MoveDummy
        // set.
        canBePlaced = CheckCellAvailability(onHoveredCells);
        if (canBePlaced)
        {
            PlaceObject(onHoveredCells);
            isSuccess = true;
        }
        else
        {
            isSuccess = false;
        }
    }

    public void OnItemSold()
    {
        foreach (var cell in this._currentCells)
        {
            cell.EmptyCell();
        }
    }

    private void PlaceObject(List<Cell> cells)
    {
        // Old cells are emptied before new ones are filled, so cells shared by the old and new
        // spots end up filled by this item.
        foreach (var cell in this._currentCells)
        {
            cell.EmptyCell();
        }
        foreach (var cell in cells)
        {
            cell.FillCell(this);
        }

        _currentCells = cells;

        // Needs at least one cell, and uses the same first-cell, first-pivot rule as SnapToCell.
        CastleObj.transform.position = new Vector3(cells[0].Center.x - _segmentPivots[0].x, 0, cells[0].Center.z - _segmentPivots[0].z);
        if (ActiveDummy)
        {
            // A carried item takes the dummy's rotation, which RotateItem may have changed.
            CastleObj.transform.rotation = ActiveDummy.transform.rotation;
        }
        DestroyDummy();
    }

    public void CreateDummy()
	{
		// Loads the prefab for this type, team and level, and instantiates it at the object's pose
		// as a preview.
		XItem objectDecleration = GameScenario.GetObjectDecleration(CastleObj.Type, CastleObj.Team);
		objectDecleration.Level = CastleObj.Level;

		GameObject asset = Resources.Load<GameObject>(objectDecleration.ResourceFullPath());
		ActiveDummy = Instantiate(asset);
		ActiveDummy.transform.rotation = CastleObj.transform.rotation;
		ActiveDummy.transform.position = CastleObj.transform.position;
		// Gameplay, collision, networking and animation components are removed, so the copy is
		// only visual.
		Destroy(ActiveDummy.GetComponent<Item>());
		Destroy(ActiveDummy.GetComponent<Collider>());
		Destroy(ActiveDummy.GetComponent<NetworkIdentity>());
		Destroy(ActiveDummy.GetComponent<ItemAnimator>());
		// The real object's collider becomes a trigger for the carry; DestroyDummy turns it back.
		GetComponent<Collider>().isTrigger = true;
		meshes = ActiveDummy.GetComponentsInChildren<MeshRenderer>();
		// The loop leaves mats sized for the last mesh's material count, and SetDummyMaterial then
		// fills that one array for every mesh.
		for (int i = 0; i < meshes.Length; i++)
		{
			mats = new Material[meshes[i].materials.Length];
		}
	}

    /// <summary>
    /// Clears all the cells the item occupies
    /// </summary>
    public void ClearCells()
    {
        foreach (var cell in this._currentCells)
        {
            cell.EmptyCell();
        }
    }

    public void DestroyDummy()
    {
        if (ActiveDummy)
        {
            GetComponent<Collider>().isTrigger = false;
            Destroy(ActiveDummy);
        }
    }

    public void OnDestroy()
    {
        // The panel and indicator live outside this object's hierarchy, so they are destroyed here
        // by hand.
        if (_panel) Destroy(_panel.gameObject);
        if (Indicator != null) Destroy(Indicator.gameObject);
    }

    public void MoveDummy(Vector3 hitPos)
    {
        if (ActiveDummy == null) return;
        if (Floor == null) return;
        if (ActiveDummy)
        {
            // The distance ahead of the carrier grows with Height but stays between 1.5 and 3.
            // Height 1 gives 1.5, Height 2 gives 2, and Height 5 gives 3.
            float value = UnityEngine.Mathf.Clamp(this.Height, 1.5f, 3f);
            ActiveDummy.transform.position = hitPos + Carrier.transform.forward * value;

            // Snapping runs before the check, so the tint reflects the cells at the snapped spot.
            SnapToCell();
            if (CheckCellAvailability(onHoveredCells))
                SetDummyMaterial(Singleton<SettingsHelper>.Instance.PositiveMaterial);
            else
                SetDummyMaterial(Singleton<SettingsHelper>.Instance.NegativeMaterial);
        }
    }

    public void RotateItem()
    {
        // Steps through 0, 90, 180 and 270, and wraps back to 0 on the fourth turn.
        diffRot += 90;
        if (diffRot == 360) diffRot = 0;
        Rotate();
    }

    private void Rotate()
    {
        // The offset is added to the object's placed yaw, not to the dummy's yaw, so turns count
        // from where the object stood. This needs ActiveDummy, so CarryObject must run first.
        float rotation = CastleObj.transform.rotation.eulerAngles.y;

        rotation = Utils.ClampRotation(rotation + diffRot);

        Quaternion q = Quaternion.identity;
        q.eulerAngles = new Vector3(0, rotation, 0);
        ActiveDummy.transform.rotation = q;
        SetRotation(rotation);
    }

    private void SetRotation(float rotation)
    {
        // Matches exact angles only; any other value leaves _currentOrientation as it was.
        switch (rotation)
        {
            case 0:
            case 360:
                _currentOrientation = FacingTowards.Down;
                break;

            case 90:
            case -270:
                _currentOrientation = FacingTowards.Left;
                break;

            case -90:
            case 270:
                _currentOrientation = FacingTowards.Right;
                break;

            case 180:
            case -180:
                _currentOrientation = FacingTowards.Up;
                break;
        }

        // Up and Down count as horizontal, Left and Right as vertical, so Down to Left swaps Width
        // and Height but Down to Up does not. The swap must come before GetPivots, which reads
        // both.
        if (GetOrientation(LastOrientation) != GetOrientation(_currentOrientation)) SwitchOrientation();
        _segmentPivots = GetPivots();
        LastOrientation = _currentOrientation;
    }

    private ObjectOrientation GetOrientation(FacingTowards ft)
    {
        if (ft == FacingTowards.Up || ft == FacingTowards.Down)
            return ObjectOrientation.Horizontal;
        else return ObjectOrientation.Vertical;
    }

    private void SwitchOrientation()
    {
        int temp = Width;
        Width = Height;
        Height = temp;
        _offset = Utils.GetItemOffset(Width, Height);
    }

    public void SetDummyMaterial(Material mat)
    {

        // Every material slot of every dummy mesh gets the one given material.
        for (int i = 0; i < meshes.Length; i++)
        {
            for (int j = 0; j < mats.Length; j++)
            {
                mats[j] = mat;
            }
            meshes[i].materials = mats;
        }
    }

    public void OnMoveStart()
    {
        ItemAnimator.AnimateCarry();
        AudioSource source = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Carry, source);
    }

    public void OnMoveEnded()
    {
        // Shows the indicator again after a move; CloseIndicator is what hides it.
        if (this.Indicator != null) this.Indicator.gameObject.SetActive(true);
        ItemAnimator.AnimateDrop();
        AudioSource source = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Drop, source);
    }

    #region Processing

    public virtual void Interact(CharacterControl cc = null)
    {
        AudioSource source = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Interact, source);
    }
    public virtual void EndInteract()
    {
        CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.StopClip(AudioKey.Interact);
    }

    public virtual void Put(CharacterControl cc)
    {
        // Mold types get no feedback. Other types snap to scale 1 at once, then shake for 0.3
        // seconds.
        if (CastleObj.Type != XItemTypes.ArbaletMold && CastleObj.Type != XItemTypes.ArmorMold
            && CastleObj.Type != XItemTypes.ShieldMold && CastleObj.Type != XItemTypes.SwordMold)
        {
            transform.DOScale(1, 0);
            transform.DOShakeScale(0.3f, 0.3f, 10, 90, true);
        }
    }

    public virtual void Process()
    {

    }

    public virtual void EndProcess()
    {

    }

    public virtual void TriggerAnimation(ParticleSystem particles = null)
    {

    }

    public virtual void TriggerRevoke(ParticleSystem particles = null)
    {

    }
    public virtual void SetInteractorCC(CharacterControl cc)
    {
        _interactorCC = cc;
    }

    public virtual void Take()
    {
    }
    #endregion

    // Update is called once per frame
    public virtual void Update()
    {
        // Pressing Back while the object is being moved asks the carrier to cancel the drop, and
        // the callback destroys the dummy.
        if (Input.GetButtonDown("Back") && CastleObj.Moving)
        {
            Carrier.CancelDrop(CastleObj, () => DestroyDummy());

        }
    }

    public virtual void ShowUpgradeUI()
    {
        CastleObj.ShowItemActionBar(ItemActionType.Upgrade);
    }

    public virtual void HideUpgradeUI()
    {
        CastleObj.DestroySlider();
    }

    public virtual void ShowSellUI()
    {
        CastleObj.ShowItemActionBar(ItemActionType.Sell);
    }

    public virtual void HideSellUI()
    {
        CastleObj.DestroySlider();
    }

    public void PlayBreakingSFX()
    {
        activeSource = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.PGBreak, activeSource);
    }

    public void PlaySellSFX()
    {
        activeSource = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Sell, activeSource);
    }

    public void PlayBuySFX()
    {
        activeSource = CTeamHelper.GetTeamCastle(this.CastleObj.Team).CastleAudioHelper.GetCastleSource();
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Buy, activeSource);
    }

    public void Alert()
    {
        // Only ovens react to Alert.
        if (CastleObj.Type == XItemTypes.Oven)
        {
            ShakeAnimation();
        }
    }

    private void ShakeAnimation()
    {
        // The isShaking flag prevents overlapping shakes; ErrorShake shares it, so neither starts
        // while the other is running.
        if (!isShaking)
        {
            isShaking = true;
            // Keeps shaking in a loop while the object is working.
            _tween = transform.DOShakeScale(0.3f, 0.16f, 10, 90, true).OnComplete(() =>
            {
                isShaking = false;
                // The loop ends once the object stops working; otherwise the completion starts the
                // next shake.
                if (!CastleObj.IsWorking)
                {
                    DOTween.Kill(_tween);
                    return;
                }

                ShakeAnimation();
            });
        }
    }


    public void ErrorShake()
    {
        if (!isShaking)
        {
            isShaking = true;
            // Runs a short 0.1 second rotation shake; the flag clears when it completes.
            _tween = transform.DOShakeRotation(0.1f, 8f, 5, 0, true).OnComplete(() =>
            {
                isShaking = false;
                DOTween.Kill(_tween);
            });
        }
    }
}
