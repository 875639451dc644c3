using UnityEngine;

/// <summary>
/// Scene singleton: Awake stores the component as the instance; Instance is null until then.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance;

    public static T Instance => _instance;

    public virtual void Awake()
    {
        _instance = this as T;
    }
}
