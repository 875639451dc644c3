using UnityEngine;

/// <summary>
/// The game camera (on Camera.main). While CanMove is set it slides sideways after the local
/// player's character, within SettingsHelper's camera limits; map mode moves it to the zoomed-out
/// view of SettingsHelper (used by the commander's ballista aim) and back.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public bool CanMove = true;

    private bool _isMapMode;
    private Vector3 _savedPosition;
    private Vector3 _savedRotation;
    private float _savedFov;

    void LateUpdate()
    {
        if (_isMapMode || !CanMove)
        {
            return;
        }

        var settings = Singleton<SettingsHelper>.Instance;
        var player = Singleton<CPlayerHelper>.Instance?.Player?.PlayerClientObject;
        if (settings == null || player == null)
        {
            return;
        }

        var targetX = Mathf.Clamp(player.transform.position.x, settings.CameraMoveLeftLimit, settings.CameraMoveRightLimit);
        var position = transform.position;
        position.x = Mathf.Lerp(position.x, targetX, settings.CameraMoveSpeed * Time.deltaTime);
        transform.position = position;
    }

    /// <summary>
    /// Toggles the map view; the second call puts the camera back where it was.
    /// </summary>
    public void SwitchMapMode()
    {
        var settings = Singleton<SettingsHelper>.Instance;
        var cam = GetComponent<Camera>();
        _isMapMode = !_isMapMode;

        if (_isMapMode)
        {
            _savedPosition = transform.position;
            _savedRotation = transform.eulerAngles;
            if (cam != null)
            {
                _savedFov = cam.fieldOfView;
            }

            if (settings != null)
            {
                transform.position = settings.zoomedOutCameraPos;
                transform.eulerAngles = settings.zoomedOutCameraRot;
                if (cam != null)
                {
                    cam.fieldOfView = settings.zoomedOutFov;
                }
            }

            // A tutorial's map-mode step is done once the map view shows.
            if (Singleton<CPlayerHelper>.Instance?.Game.GameType == GameTypes.Tutorial)
            {
                EventManager.FireLocal<TutorialAction>(InteractionType.MapMode, TutorialAction.Create(InteractionType.MapMode, null));
            }
        }
        else
        {
            transform.position = _savedPosition;
            transform.eulerAngles = _savedRotation;
            if (cam != null)
            {
                cam.fieldOfView = _savedFov;
            }
        }
    }
}
