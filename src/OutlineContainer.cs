/*
 * An empty component with no fields or behaviour.
 */
using Mirror;
using UnityEngine;

public class OutlineContainer : MonoBehaviour
{
}
