/*
 * Destroys every game object that starts a collision with this object.
 */
using UnityEngine;

public class FallDetectionPlane : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
    {
        Destroy(collision.gameObject);
    }
}
