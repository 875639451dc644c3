/*
 * Turns Pivot while W, S, A or D is held, by Sensitivity degrees per frame about its local x and y
 * axes. It then stores the pivot's world yaw in Y. Because the step is per frame, the speed
 * depends on frame rate: 0.5 at 60 fps gives 30 degrees per second.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NewBallista : MonoBehaviour {
    private Vector2 AxesValue;

    public Transform Pivot;
    public float Sensitivity = 0.5f;

    public float Y;

     

    // Use this for initialization
    private void Start () {
     
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKey(KeyCode.W))
        {
            Pivot.Rotate(((Vector3.left) * Sensitivity));
        }
        if (Input.GetKey(KeyCode.S))
        {
            Pivot.Rotate(((Vector3.right) * Sensitivity));
        }
        if (Input.GetKey(KeyCode.A))
        {
            Pivot.Rotate(((Vector3.down) * Sensitivity));
        }
        if (Input.GetKey(KeyCode.D))
        {
            Pivot.Rotate(((Vector3.up) * Sensitivity));
        }

        Y =  Pivot.eulerAngles.y;
        
    }

    void Aim()
    {

    }
}
