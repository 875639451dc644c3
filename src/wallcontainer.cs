using UnityEngine;

/// <summary>
/// Marks the mesh child of one castle wall.
/// </summary>
public class wallcontainer : MonoBehaviour
{
}
