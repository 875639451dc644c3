/*
 * Draws the launch arc each frame in a LineRenderer. When Space is released, it fires the
 * rigidbody with the same impulse that the preview assumes.
 */
using UnityEngine;

public class PathProjection : MonoBehaviour {

    private LineRenderer _lr;
    private float _initialForce = 15f;
    int i;
    private Rigidbody _rb;

    private Vector3 _startPosition;
    private Vector3 _startVelocity;
    private float _initialAngle = -45f;
    private Quaternion _rot;
    private int _points = 50;
    private float _timer = 0.1f;

    // Use this for initialization
    void Start()
    {
        _lr = GetComponent<LineRenderer>();
        _rb = GetComponent<Rigidbody>();

        // Pitches the launch direction 45 degrees about the x axis relative to the object's
        // forward vector.
        _rot = Quaternion.Euler(_initialAngle, 0, 0);
    }

    // Update is called once per frame
    void Update () {

        drawline();

        if (Input.GetKeyUp(KeyCode.Space))
        {

                _rb.isKinematic = false;
                _rb.AddForce(_rot * (_initialForce * transform.forward), ForceMode.Impulse);
            

        }
    }

    void drawline()
    {
       
            i = 0;
            _lr.positionCount = _points;
            _lr.enabled = true;

            _startPosition = transform.position;
            // Dividing the impulse by the mass gives the velocity the launch will produce, so the
            // drawn arc matches that launch speed.
            _startVelocity = _rot * (_initialForce * transform.forward) / _rb.mass;

            _lr.SetPosition(i, _startPosition);

            float time = 0f;
            // The first two points both sit at time 0, and point 49 is at 4.8 seconds. The curve
            // is not cut at the ground.
            while (i < _lr.positionCount - 1)
            {
                i++;
                var newPosition = _startPosition + time * _startVelocity;
                newPosition.y = _startPosition.y + _startVelocity.y * time + 0.5f * Physics.gravity.y * time * time;

                _lr.SetPosition(i, newPosition);
                time += _timer;
            }

        
    }
}
