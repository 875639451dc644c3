/*
 * Moves a projectile along a given list of points at a pace set by speedMultiplier, turning it
 * toward each next point, and plays the attached particles at the end before destroying itself.
 */
using DG.Tweening;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public float speedMultiplier = 5;
    private Vector3[] _path;
    private float distance;
    private ParticleSystem _particles;
    private bool isLauncing;

    public void Init(System.Collections.Generic.List<Vector3> path, float offset, float _distance)
    {
        _path = path.ToArray();
        distance = _distance;
        Launch();
    }

    private void Launch()
    {
        isLauncing = true;
        // Flight time is distance over speedMultiplier: a 20-unit shot at 5 takes 4 seconds.
        transform.DOPath(_path, distance/speedMultiplier, PathType.Linear, PathMode.Full3D,10)
            .OnComplete(() =>
            {
                _particles?.Play();
                
                Destroy(gameObject);
                isLauncing = false;
            })
            .OnWaypointChange(UpdateProjectileRotation).SetEase(Ease.Linear);


    }



  
    void Update()
    {
        // Keeps the particles on the projectile, so they play where it lands.
        if (_particles != null && isLauncing)
            _particles.transform.position = transform.position;
    }

    private void UpdateProjectileRotation(int indx)
    {
        if (indx < _path.Length)
            transform.LookAt(_path[indx]);
    }

    public void SetParticles(ParticleSystem ps)
    {
        _particles = ps;
    }
}
