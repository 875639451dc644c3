using UnityEngine;

/// <summary>
/// A place units use in and out of the castle (spawn, queue slot, wear slot, exit, siege path),
/// holding the unit that currently stands on it.
/// </summary>
public class XWaypoint : MonoBehaviour
{
    public WaypointType Type;
    public int Team;
    /// <summary>
    /// Position in the castle's waypoint list; units move up from Order to Order + 1.
    /// </summary>
    public int Order;
    public GameObject Unit;
    public bool IsEmpty;
}
