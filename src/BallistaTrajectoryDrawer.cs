using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a projectile-arc preview each frame and moves the landing marker to the last point above
/// ground level.
/// </summary>
public class BallistaTrajectoryDrawer : MonoBehaviour
{
    int i;
    private int _points = 120;

    private LineRenderer _lr;
    private float _timer = 0.05f;
    private float _initialForce = 15f;
    public Rigidbody Rb;

    private Vector3 _startPosition;
    private Vector3 _startVelocity;
    private float _initialAngle;
    private Quaternion _rot;

    public List<Vector3> PathList;
    public GameObject Indicator;
    // Start is called before the first frame update
    void Start()
    {
        _lr = GetComponent<LineRenderer>();
        _rot = Quaternion.Euler(_initialAngle, 0, 0);
        SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
       
         drawline();
    }

    public void SetActive(bool state)
    {
        if(state == true)
        {
            // A new marker is created on every activation, so calling this with true twice leaves
            // the first marker undestroyed.
            GameObject prefab = Resources.Load<GameObject>("Shared/GamePlay/circle_red");
            Indicator = Instantiate(prefab);
        }else
        {
            if(Indicator != null)
                Destroy(Indicator);
        }


        _lr.enabled = state;
    }
    void drawline()
    {
        i = 0;
        _lr.positionCount = _points;

        _startPosition = transform.position;
        // Velocity is the forward direction tilted by _rot and scaled by force; with the angle at
        // 0 the tilt does nothing.
        _startVelocity = _rot * (_initialForce * transform.forward) / 1;

        _lr.SetPosition(i, _startPosition);
        PathList = new List<Vector3>();

        float time = 0f;
        while (i < _lr.positionCount - 1)
        {
            i++;
            var newPosition = _startPosition + time * _startVelocity;
            // Height follows y0 + vy*t + g*t*t/2; at 0.05 s steps, 120 points cover about 6
            // seconds of flight.
            newPosition.y = _startPosition.y + _startVelocity.y * time + 0.5f * Physics.gravity.y * time * time;
            if (newPosition.y > 0f)
            {
                _lr.SetPosition(i, newPosition);
                PathList.Add(newPosition);
            }
            else
            {
                // The last point kept above y = 0 becomes the landing spot; PathList is empty if
                // the first step is already at or below zero, and the marker then stays put.
                if (Indicator != null && PathList.Count > 0)
                            Indicator.transform.position = PathList[PathList.Count - 1];
                // Trims the line so it ends where the arc meets the ground.
                _lr.positionCount = i;
                return;
            }
            time += _timer;
        }
    }
}
