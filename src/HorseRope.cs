/*
 * Draws a sagging rope between the Player and Horse transforms as a quadratic Bezier curve, with
 * its control point at their midpoint lowered to y 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class HorseRope : MonoBehaviour
{
    public Transform Player;
    public Transform Horse;

    private LineRenderer _lineRenderer;

    private void Start()
    {
        _lineRenderer = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        // Nothing is drawn until SetRope supplies a player transform.
        if (Player)
            _lineRenderer.SetPositions(ReturnBezierPoints().ToArray());
    }

    public void SetRope(Transform _player, Transform _horse)
    {
        Horse = _horse;
        Player = _player;
    }

    private List<Vector3> ReturnBezierPoints()
    {
        List<Vector3> pointsList = new List<Vector3>();
        Vector3 midPoint = (Player.position + Horse.position) / 2;
        midPoint.y = 0;
        // Steps of 0.05 give about 21 samples; positionCount is set from the list so it matches
        // however many the loop produces.
        for (float ratio = 0; ratio <= 1; ratio += 0.05f)
        {
            Vector3 p1 = Vector3.Lerp(Player.position, midPoint, ratio);
            Vector3 p2 = Vector3.Lerp(midPoint, Horse.position, ratio);
            Vector3 inLerpPoint = Vector3.Lerp(p1, p2, ratio);
            pointsList.Add(inLerpPoint);
        }

        _lineRenderer.positionCount = pointsList.Count;
        return pointsList;

    }
}
