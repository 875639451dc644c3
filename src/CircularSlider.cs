using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Radial progress shown over a castle object while it is worked (the trash being emptied): the
/// ring fills over the object's InteractionTime and starts again for the next good. EndInteract
/// destroys it.
/// </summary>
public class CircularSlider : MonoBehaviour
{
    [SerializeField] private Image _fill;

    private CastleObject _owner;
    private float _elapsed;

    public void Init(CastleObject co)
    {
        _owner = co;
        _elapsed = 0;
        if (_fill == null)
        {
            _fill = GetComponentInChildren<Image>();
        }

        UpdateView();
    }

    void Update()
    {
        if (_owner == null)
        {
            return;
        }

        _elapsed += Time.deltaTime;
        UpdateView();
    }

    void UpdateView()
    {
        if (_owner == null)
        {
            return;
        }

        if (_fill != null)
        {
            _fill.fillAmount = _owner.InteractionTime > 0 ? (_elapsed % _owner.InteractionTime) / _owner.InteractionTime : 1f;
        }

        transform.position = JallaRia.Utils.GetWorldPositionForUIObject(_owner.gameObject, _owner.uiPosition);
    }
}
