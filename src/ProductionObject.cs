using UnityEngine;

/// <summary>
/// Marks a networked carried object, whose control the server hands to the carrying player.
/// </summary>
public class ProductionObject : MonoBehaviour
{
}
