/*
 * Finds the same-team castle door for the minion or player this object sits under, and opens or
 * closes it by proximity. GetDoor must run before DetectDoor, which reads both cached fields.
 */
using UnityEngine;
using System.Linq;

public class CastleDoorHelper : MonoBehaviour
{
    private CastleDoor _door;
    private Transform _transform;

    private bool previousOpenState;

    private void Start()
    {

    }

    public void GetDoor()
    {
        // A parent Minion takes priority; with neither a Minion nor a Player above, the player
        // branch fails on null.
        Minion minion = GetComponentInParent<Minion>();
        Player player = GetComponentInParent<Player>();
        if (minion != null)
        {
            _transform = minion.transform;
            _door = FindObjectsOfType<CastleDoor>().FirstOrDefault(x => x.CompareTag("Door") && x.Team == minion.Team);
        }

        else
        {
            _transform = player.transform;
            _door = FindObjectsOfType<CastleDoor>().FirstOrDefault(x => x.CompareTag("Door") && x.Team == player.Team);
        }
    }

    private void DetectDoor()
    {
        // Radius is 1.5 times the pickup distance, so a distance of 2 searches 3 units. Any nearby
        // collider with the door's tag and a same-team CastleDoor counts, not only the cached
        // door.
        if (Physics.OverlapSphere(_transform.position, 1.5f * Singleton<SettingsHelper>.Instance.ObjectPickUpDistance)
                .Where(x => x.CompareTag(_door.tag)).ToArray().FirstOrDefault(x=> x.GetComponent<CastleDoor>() != null && x.GetComponent<CastleDoor>().Team == _door.Team) != null)
        {
            _door.Open();
            previousOpenState = true;
            return;
        }

        // Close runs once after the door leaves range; previousOpenState stops repeated Close
        // calls on later checks.
        if (previousOpenState)
        {
            _door.Close();
            previousOpenState = false;
        }

    }

    private void Update()
    {

    }
}
