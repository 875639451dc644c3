using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A countdown bar under a world object: it empties over the given time, follows the object on
/// screen, and removes itself when the time is up.
/// </summary>
public class TimerBar : MonoBehaviour
{
    [SerializeField] private Image _fill;

    private Transform _follow;
    private float _duration;
    private float _timeLeft;
    private bool _isRunning;

    public void StartTimer(float duration, Transform follow)
    {
        _follow = follow;
        _duration = duration;
        _timeLeft = duration;
        _isRunning = true;
        Show();
    }

    private void Update()
    {
        if (!_isRunning)
        {
            return;
        }

        _timeLeft -= Time.deltaTime;

        if (_timeLeft <= 0f || _follow == null)
        {
            _isRunning = false;
            Destroy(gameObject);
            return;
        }

        Show();
    }

    private void Show()
    {
        if (_fill != null)
        {
            _fill.fillAmount = _duration > 0f ? Mathf.Clamp01(_timeLeft / _duration) : 0f;
        }

        if (_follow != null)
        {
            transform.position = JallaRia.Utils.GetWorldPositionForUIObject(_follow.gameObject, UIPosition.Down);
        }
    }
}
