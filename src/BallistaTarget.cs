using UnityEngine;

/// <summary>
/// Aiming marker of a team's ballista; the ballista fires at the position of its own team's marker.
/// </summary>
public class BallistaTarget : MonoBehaviour
{
    public int Team;
}
