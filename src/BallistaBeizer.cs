using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the arc a ballista arrow flies along: a quadratic Bezier curve from the spear to the
/// target whose control point lies above the middle of the shot.
/// </summary>
public class BallistaBeizer : MonoBehaviour
{
    [SerializeField] private float _height = 10f;
    [SerializeField] private int _segments = 20;

    public List<Vector3> Path { get; private set; } = new List<Vector3>();

    public void Activate(Vector3 start, Vector3 target)
    {
        var control = (start + target) * 0.5f + Vector3.up * _height;

        Path = new List<Vector3>();
        for (int i = 0; i <= _segments; i++)
        {
            float t = (float)i / _segments;
            float u = 1f - t;
            Path.Add(u * u * start + 2f * u * t * control + t * t * target);
        }
    }
}
