/*
 * Draws a straight rope on the attached LineRenderer from a fixed point near the anvil cradle to a
 * character's hand. SetRope stores the character and hand and starts the hold animation. While a
 * hand is set, Update spreads the renderer's existing points evenly along that line each frame.
 * ResetRope ends the hold animation, clears the references so Update stops, and collapses every
 * point to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnvilRope : MonoBehaviour
{
    private LineRenderer _lineRenderer;

    private Transform _handRef;
    private CharacterControl _cc;

    private Vector3 _firstLinePoint;

    private void Start()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        // Point 0 is cached once and used as an offset from the renderer's transform, so it must
        // be set up before Start runs.
        _firstLinePoint = _lineRenderer.GetPosition(0);
    }

    public void SetRope(CharacterControl cc)
    {
        _cc = cc;
        _handRef = cc.HandRef;
        cc.CharacterAnimator.HoldAnvilRope(true);
    }

    private void Update()
    {
        if (_handRef)
            _lineRenderer.SetPositions(ReturnPoints(GetPoints()).ToArray());
    }

    /// <summary>
    /// Reads the current positions only to get a list of the right length for ReturnPoints and
    /// ResetRope to overwrite.
    /// </summary>
    private List<Vector3> GetPoints()
    {
        int positionCount = _lineRenderer.positionCount;
        List<Vector3> points = new List<Vector3>();

        for (int i = 0; i < positionCount; i++)
            points.Add(_lineRenderer.GetPosition(i));

        return points;

    }


    private List<Vector3> ReturnPoints(List<Vector3> pointsList)
    {
        Vector3 tempFirstPoint = _lineRenderer.transform.position + _firstLinePoint; // Point of anvil cradle box
        // Example: 5 positions gives a divisor of 4, so point 0 is the cradle point and point 4
        // lands exactly on the hand.
        float positionCount = _lineRenderer.positionCount - 1;
        Vector3 dir = (_handRef.transform.position - tempFirstPoint) / positionCount; // Direction between cradle and hand

        for (int i = 0; i < pointsList.Count; i++)
            pointsList[i] = tempFirstPoint + dir * i;

        return pointsList;

    }

    public void ResetRope()
    {
        // Returns early when no rope was set, so calling it twice does nothing.
        if (_cc == null)
            return;

        _cc.CharacterAnimator.HoldAnvilRope(false);
        _handRef = null;
        _cc = null;
        List<Vector3> points = GetPoints();
        for (int i = 0; i < points.Count; i++)
            points[i] = Vector3.zero;

        _lineRenderer.SetPositions(points.ToArray());
    }
}
