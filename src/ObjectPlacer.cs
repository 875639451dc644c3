/*
 * Writes castle object layouts back into the scenario. LoadObjects gathers every CastleObject in
 * the scene. SaveObjectPositions then matches a team's objects by type and order to the scenario
 * castle's objects, storing each one's offset position and Euler rotation under that team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectPlacer : MonoBehaviour
{
    public float Castle0OffsetX = 51f;
    public float Castle0OffsetZ = 11f;


    public float Castle1OffsetX = -40f;

    public List<CastleObject> objects;
    public void LoadObjects()
    {
        objects = FindObjectsOfType<CastleObject>().ToList();
    }

    public void SaveObjectPositions(int team)
    {
        // Sorting by type keeps objects of the same type together, so index restarts at 0 for each
        // new type. For example, two tents get indexes 0 and 1 and map to the first and second
        // tent entries.
        var objs = objects.Where(x => x.Team == team).OrderBy(x => x.Type);

        int index = -1;
        XItemTypes currentType = XItemTypes.Unsetted;

        foreach (var obj in objs)
        {

            if (currentType != obj.Type)
            {
                index = -1;
                currentType = obj.Type;

            }


            index++;

            XCastleObject target = null;

            if (index > 0)
            {
                // For the nth object of a type, the scenario castle needs at least n+1 entries of
                // that type.
                target = Singleton<GameScenario>.Instance.Game.Castle.Objects.Where(x => x.ObjectType == obj.Type).ToList()[index];

            }
            else
            {
                target = Singleton<GameScenario>.Instance.Game.Castle.Objects.FirstOrDefault(x => x.ObjectType == obj.Type);

            }




            if (team == 0)
            {

                // Team 0 subtracts both offsets. For example, x 60 and z 20 are stored as 9 and 9.
                target.Positions[obj.Team] = new Position(obj.transform.position.x - Castle0OffsetX, obj.transform.position.y, obj.transform.position.z - Castle0OffsetZ);
                target.Rotations[obj.Team] = new Position(obj.transform.eulerAngles.x, obj.transform.eulerAngles.y, obj.transform.eulerAngles.z);
            }
            else
            {
                // For team 1, (-40 - x) times -1 gives x + 40, so x -50 is stored as -10. Z reuses
                // the team 0 offset.
                target.Positions[obj.Team] = new Position((Castle1OffsetX - obj.transform.position.x) * -1, obj.transform.position.y, obj.transform.position.z - Castle0OffsetZ);

                target.Rotations[obj.Team] = new Position(obj.transform.eulerAngles.x, obj.transform.eulerAngles.y, obj.transform.eulerAngles.z);
            }
        }





    }
}
