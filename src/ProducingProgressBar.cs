/*
 * A progress bar that follows a castle object on screen and fills with real time. One of three
 * Init overloads sets the owner and the slider length: the owner's interaction time, the game's
 * object upgrade time, or a given time. It then picks a production or interaction mode, which
 * chooses the fill and icon sprites. Update adds frame time to the slider; when the slider is
 * full, a production bar on a burnable owner switches to burning, and any other bar destroys
 * itself. Each frame it also shows the owner's siege weapon queue count and re-anchors over the
 * owner.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProducingProgressBar : MonoBehaviour
{
    [SerializeField]
    private Image _fillBar, _icon;
    /// <summary>
    /// Sprites are picked by array position, so the inspector order matters. Fill sprites: 0
    /// processing, 1 burning, 2 cooling, 3 forging and building, 4 upgrade and sell. Icons 0 to 3
    /// follow the same production order, then 4 upgrade, 6 sell and 7 building.
    /// </summary>
    [SerializeField]
    private Sprite[] _fillImages, _icons;
    private Slider _slider;
    private CastleObject _owner;
    private ProductionType _productionType;
    private ItemActionType _interactionType;

    /// <summary>
    /// Screen offset taken from the owner's declaration UI settings, set once by Init.
    /// </summary>
    Vector2 offset;

    /// <summary>
    /// Set once the icon starts rocking, so repeated alerts add no extra tweens.
    /// </summary>
    private bool _isAlarm;
    public TextMeshProUGUI UpgradeCost;
    public TextMeshProUGUI QueueText;

    public void Init(CastleObject obj, ProductionType type)
    {
        _owner = obj;
        _slider = GetComponent<Slider>();
        _slider.maxValue = _owner.InteractionTime;
        _slider.value = 0;

        SwitchProcess(type);

        SetOffset();
        UpdatePosition();
    }

    /// <summary>
    /// Upgrade and sell bars both last the game's object upgrade time.
    /// </summary>
    public void Init(ItemActionType type, CastleObject co)
    {
        _owner = co;
        _slider = GetComponent<Slider>();
        _slider.maxValue = GameScenario.Instance.Game.ObjectUpgradeTime;
        _slider.value = 0;

        SwitchInteraction(type);

        SetOffset();
        UpdatePosition();
    }

    public void Init(ProductionType type, float time, CastleObject co)
    {
        _owner = co;
        _slider = GetComponent<Slider>();
        _slider.maxValue = time;
        _slider.value = 0;

        SwitchProcess(type);

        SetOffset();
        UpdatePosition();
    }

    void SwitchProcess(ProductionType type)
    {
        UpgradeCost.transform.parent.gameObject.SetActive(false);

        switch (type) 
        {
            case ProductionType.Processing:
                StartProcessing();
                break;
        
            case ProductionType.Burning:
                StartBurning();
                break;

            case ProductionType.Cooling:
                StartCooling();
                break;

            case ProductionType.Forging:
                StartForging();
                break;

            case ProductionType.Building:
                StartBuildingCatapult();
                break;
        }
    }

    void SwitchInteraction(ItemActionType type)
    {
        UpgradeCost.transform.parent.gameObject.SetActive(false);
        switch (type) 
        {
            case ItemActionType.Upgrade:
                UpgradeCost.transform.parent.gameObject.SetActive(true);
                // Shows the upgrade entry indexed by the owner's current level; for example, level
                // 2 reads Upgrades[2].
                float upgradeCost = GameScenario.GetObjectDecleration(_owner.Type, _owner.Team).Upgrades[_owner.Level].UpgradeCost;
                UpgradeCost.text = upgradeCost.ToString();
                StartUpgrading();
                break;
            case ItemActionType.Sell:
                UpgradeCost.transform.parent.gameObject.SetActive(true);
                var attribute = GameScenario.GetObjectDecleration(_owner.Type, _owner.Team);
                // The sell value is the first upgrade entry's price times the sell multiplier; for
                // example, 100 × 0.5 shows 50.
                float sellCost = attribute.Upgrades[0].Price * attribute.SellMultiplier;
                UpgradeCost.text = sellCost.ToString();
                StartSelling();
                break;
        }
    }

    void Update()
    {
        if (_productionType != ProductionType.None)
        {
            _slider.value += Time.deltaTime;

            if (_slider.value >= _slider.maxValue)
            {
                // Any finished production on a burnable owner, even a finished burn, restarts as a
                // burn over the owner's burn time. Only bars on non-burnable owners end here.
                if (_owner.IsBurnable)
                {
                    SwitchProcess(ProductionType.Burning);
                }
                else
                {
                   _productionType = ProductionType.None;
                   Destroy(gameObject);
                }
            }
        }

        if (_interactionType != ItemActionType.None)
        {
            _slider.value += Time.deltaTime;
            if (_slider.value >= _slider.maxValue)
            {
                _interactionType = ItemActionType.None;
                Destroy(gameObject);

            }
        }

        // Runs in every mode; the owner's siege weapon count shows only while it is positive.
        if (_owner.SiegeWeaponCount > 0)
        {
            QueueText.gameObject.SetActive(true);
            QueueText.text = _owner.SiegeWeaponCount.ToString();
        }
        else
        {
            QueueText.gameObject.SetActive(false);
            QueueText.text = "";
        }

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        // A destroyed owner fails Unity's null check, which leaves the bar where it was.
        if (_owner != null && _owner.gameObject != null)
        {
            transform.position = JallaRia.Utils.GetWorldPositionForUIObject(_owner.gameObject, _owner.uiPosition, offset.x, offset.y);
        }
    }

    private void SetOffset()
    {
        var setting = GameScenario.GetObjectDecleration(_owner.Type, _owner.Team);
        var uiDesc = setting.UI;
        this.offset = new Vector2(uiDesc.OffsetX, uiDesc.OffsetY);
    }

    void StartBuildingCatapult()
    {
        // Fires the local SiegeWeaponCreateApproved event as the building bar starts.
        EventManager.FireLocal<int>(LocalActionTypes.SiegeWeaponCreateApproved, 0);
        _productionType = ProductionType.Building;
        _fillBar.sprite = _fillImages[3];
        _icon.sprite = _icons[7];
    }

    void StartUpgrading()
    {
        _interactionType = ItemActionType.Upgrade;
        _fillBar.sprite = _fillImages[4];
        _icon.sprite = _icons[4];
    }

    void StartSelling()
    {
        _interactionType = ItemActionType.Sell;
        _fillBar.sprite = _fillImages[4];
        _icon.sprite = _icons[6];
    }

    void StartProcessing()
    {
        // Processing and building keep the length Init set. Cooling and forging replace it with
        // the owner's interaction time, even after the timed Init overload.
        _productionType = ProductionType.Processing;
        _fillBar.sprite = _fillImages[0];
        _icon.sprite = _icons[0];
    }

    void StartBurning()
    {
        _productionType = ProductionType.Burning;

        // Burning restarts from empty over the owner's burn time, then raises the alert.
        _slider.maxValue = _owner.BurnTime;
        _slider.value = 0;

        _fillBar.sprite = _fillImages[1];
        _icon.sprite = _icons[1];

        Alert();
    }

    void StartCooling()
    {
        _productionType = ProductionType.Cooling;

        _slider.maxValue = _owner.InteractionTime;
        _slider.value = 0;

        _fillBar.sprite = _fillImages[2];
        _icon.sprite = _icons[2];
    }

    void StartForging()
    {
        _productionType = ProductionType.Forging;

        _slider.maxValue = _owner.InteractionTime;
        _slider.value = 0;

        _fillBar.sprite = _fillImages[3];
        _icon.sprite = _icons[3];
    }

    public void Alert()
    {
        if (_isAlarm)
        {
            return;
        }

        _isAlarm = true;

        // Rocks the icon to -30 degrees and back forever; SetLink kills the tween when this object
        // is destroyed.
        _icon.transform.DORotate(new Vector3(0f, 0f, -30f), 0.1f).SetEase(Ease.InOutBounce).SetLoops(-1, LoopType.Yoyo).SetDelay(0.2f).SetLink(this.gameObject);
        _owner?.ItemObj?.Alert();
    }
}
