/*
 * Destroys the game object of every active DestroyContainer found in the loaded scenes.
 */
using UnityEngine;

public class DestroyManager : Singleton<DestroyManager>
{
    public static void DestroyScripts()
    {
        var destroyContainers = FindObjectsOfType<DestroyContainer>();
        foreach (var o in destroyContainers)
        {
            Destroy(o.gameObject);
        }
    }
}
