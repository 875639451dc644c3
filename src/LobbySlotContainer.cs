using UnityEngine;

/// <summary>
/// Where the lobby character of the player in seat Index stands.
/// </summary>
public class LobbySlotContainer : MonoBehaviour
{
    public int Index;
}
