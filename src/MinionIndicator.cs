using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a UI marker's horizontal position in step with the unit it tracks, and removes the marker
/// once that unit is gone or dead.
/// </summary>
public class MinionIndicator : MonoBehaviour
{
    [SerializeField] private Image minionImage;
    [SerializeField] private Image redArrow;
    [SerializeField] private Image blueArrow;
    public int Team = 0; // Set 0 or 1 to change team
    private float minUIPos;
    private float maxUIPos;
    private float curentDirection;
    public Unit UnitObj;

    private void Start()
    {
        // Starts the marker at its parent's origin until Update places it.
        transform.localPosition = Vector3.zero;
    }

    public void SetTriangle(int team)
    {
        if (team == 0)
        {
            blueArrow.gameObject.SetActive(false);
            redArrow.gameObject.SetActive(true);
        }
        else 
        {
            redArrow.gameObject.SetActive(false);
            blueArrow.gameObject.SetActive(true);
        }
    }

    public void InitialRotate(int team)
    {
        if (team == 0)
        {
            transform.Rotate(Vector3.zero);
        }
        else 
        {
            // Rotate is relative, so any team other than 0 turns the marker half a turn about the
            // vertical axis from its current rotation.
            transform.Rotate(0f, 180f, 0f);
        }
    }

    public void SetPosition(float xValue)
    {
        // Ordering the two bounds first lets them be stored either way round; with bounds 300 and
        // -300, an input of 500 clamps to 300.
        float minPixel = Mathf.Min(minUIPos, maxUIPos);
        float maxPixel = Mathf.Max(minUIPos, maxUIPos);
        float pixels = Mathf.Clamp(xValue, minPixel, maxPixel);
        this.transform.position = new Vector3(pixels, transform.position.y, transform.position.z);
    }

    private void Update()
    {
        if (UnitObj != null) // Will be destroyed if the unit is destoryed
        {
            if (Team == 1)
            {
                // Position is scaled by 720 into local x; 0.5 gives 360 for team 1 and -360 for
                // other teams.
                this.transform.localPosition = new Vector3(UnitObj.Position * 720f, 0f, 0f);
            }
            else
            {
                this.transform.localPosition = new Vector3(-UnitObj.Position * 720f, 0, 0f);
            }

            // Either death state ends the marker.
            if (UnitObj.State == UnitState.Dead || UnitObj.State == UnitState.ExplodeDead)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
