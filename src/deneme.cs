using UnityEngine;

/// <summary>
/// Empty behaviour with no per-frame logic.
/// </summary>
public class deneme : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
