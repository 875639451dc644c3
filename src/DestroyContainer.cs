using UnityEngine;

/// <summary>
/// Marks objects that are destroyed when the player leaves the lobby for a game.
/// </summary>
public class DestroyContainer : MonoBehaviour
{
}
