using DG.Tweening;
using UnityEngine;

public class LightHelper : MonoBehaviour
{
    public GameObject LightContainer;
    public Light Light;
    // Start is called before the first frame update
    void Start()
    {
        // Tilts the light container to 15 degrees over 180 seconds and back, forever.
        LightContainer.transform.DORotate(new Vector3(15, 0, 0), 180, RotateMode.Fast).SetLoops(-1, LoopType.Yoyo);


        // After 12 seconds the intensity swings between 2.6 and 0.2 over 180 seconds, looping back
        // and forth.
        DOVirtual.DelayedCall(12, 
            () => 
            {
                DOVirtual.Float(2.6f, 0.2f, 180, (float f) => { Light.intensity = f; }).SetLoops(-1, LoopType.Yoyo);
            });
    }

    // Update is called once per frame
    void Update()
    {
    }
}
