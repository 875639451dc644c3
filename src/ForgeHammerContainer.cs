using UnityEngine;

/// <summary>
/// Marks the hand child that holds the forge hammer, so clearing the hand leaves it alone.
/// </summary>
public class ForgeHammerContainer : MonoBehaviour
{
}
