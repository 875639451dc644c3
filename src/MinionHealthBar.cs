using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A minion's health bar on the minion panel: it follows the minion on screen and fills by the
/// share of health left.
/// </summary>
public class MinionHealthBar : MonoBehaviour
{
    [SerializeField] private Image _fill;
    [SerializeField] private float _height = 2.2f;

    private CMinion _minion;
    private Camera _camera;

    public void SetMinion(CMinion minion)
    {
        _minion = minion;
        _camera = Camera.main;
        Follow();
    }

    public void SetHealth(float health)
    {
        if (_fill == null || _minion == null || _minion.Minion == null)
        {
            return;
        }

        float max = _minion.Minion.MaxHealth;
        _fill.fillAmount = max > 0f ? Mathf.Clamp01(health / max) : 0f;
    }

    private void LateUpdate()
    {
        if (_minion == null)
        {
            Destroy(gameObject);
            return;
        }

        Follow();
    }

    private void Follow()
    {
        if (_camera != null && _minion != null)
        {
            transform.position = _camera.WorldToScreenPoint(_minion.transform.position + _height * Vector3.up);
        }
    }
}
