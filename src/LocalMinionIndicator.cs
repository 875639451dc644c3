/*
 * Keeps a screen-space marker 2.5 units above a minion each frame and destroys itself once the
 * minion's transform is null or destroyed.
 */
using DG.Tweening;
using UnityEngine;

public class LocalMinionIndicator : MonoBehaviour
{
    private Transform _minion;
    private Camera _camera;
    private bool _isInit = false;
    
    private void Start()
    {
     
    }

    private void Update()
    {
        if (_isInit && _minion != null)
        {
            transform.position = _camera.WorldToScreenPoint(_minion.position + 2.5f * Vector3.up);
        }
        else if (_minion == null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only the first call takes effect. It must come before the first Update, which would
    /// otherwise find no minion and destroy the marker.
    /// </summary>
    public void Init(Transform minion)
    {
        if (!_isInit)
        {
            _minion = minion;
            _camera = Camera.main;
            _isInit = true;
        }
    }
}
