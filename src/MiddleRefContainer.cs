using UnityEngine;

/// <summary>
/// Marks a point in the middle of the map that marching units head for first.
/// </summary>
public class MiddleRefContainer : MonoBehaviour
{
}
