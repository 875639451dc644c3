/*
 * A component whose Start and Update run every frame's hooks but do nothing.
 */
using UnityEngine;

public class CastleObjectSlot : MonoBehaviour
{
    void Start()
    {
        
    }

    
    void Update()
    {
        
    }

   
}
