using TMPro;
using UnityEngine;

/// <summary>
/// A floating name tag that follows its owner on screen and goes away with it. Minion tags sit
/// lower than player tags.
/// </summary>
public class NameLabel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private float _playerHeight = 2.5f;
    [SerializeField] private float _minionHeight = 1.8f;

    private Transform _owner;
    private Camera _camera;
    private float _height;
    private bool _isInit;

    public void Init(string text, Transform owner, bool isMinion)
    {
        _owner = owner;
        _camera = Camera.main;
        _height = isMinion ? _minionHeight : _playerHeight;
        _isInit = true;

        if (_text != null)
        {
            _text.text = text;
        }

        Follow();
    }

    private void LateUpdate()
    {
        if (!_isInit)
        {
            return;
        }

        if (_owner == null)
        {
            Destroy(gameObject);
            return;
        }

        Follow();
    }

    private void Follow()
    {
        if (_camera != null && _owner != null)
        {
            transform.position = _camera.WorldToScreenPoint(_owner.position + _height * Vector3.up);
        }
    }
}
