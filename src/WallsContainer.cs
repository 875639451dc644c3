using UnityEngine;

/// <summary>
/// Marks the parent of a castle's walls.
/// </summary>
public class WallsContainer : MonoBehaviour
{
}
