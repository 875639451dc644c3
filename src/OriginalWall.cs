/*
 * Behaviour with empty Start and Update; attaching it does nothing.
 */
using UnityEngine;

public class OriginalWall : MonoBehaviour
{
    private void Start()
    {

    }
    private void Update()
    {

    }
}
