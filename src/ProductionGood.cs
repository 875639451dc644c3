/*
 * Base class for carryable goods. SetData stores the XItem, and Pg must be set before pickup, put
 * or the pose check, because they read its team or type. PickUp and Put play sounds on that team's
 * castle audio source. Animation and revoke are virtual hooks for subclasses.
 * OnObjectUsedForRepair looks in front of the item for a wall owned by the local player's team
 * and, if it finds one, spawns a particle effect there.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProductionGood : MonoBehaviour
{
    public XItem Pg;
    private ProductionObject po;
    public OL.Outline Outline;

    public virtual void Start()
    {

    }

    public void SetData(XItem item)
    {
        Pg = item;
    }


    public void CheckForPoseException()
    {
        switch (Pg.Type)
        {
            case XItemTypes.StackedSmallParts:
            case XItemTypes.StackedMediumParts:
            case XItemTypes.AnvilCradle:
            case XItemTypes.MachineHammer:
                // Only these four item types get a -90 degree local yaw; every other type keeps
                // its rotation.
                transform.localRotation = Quaternion.Euler(0, -90, 0);
                break;
            default: break;
        }
    }
    #region Animation

    public virtual void PickUp(CharacterControl cc)
    {
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Pickup, CTeamHelper.GetTeamCastle(Pg.Team).CastleAudioHelper.GetCastleSource());
    }

    public virtual void Put()
    {
        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.Put, CTeamHelper.GetTeamCastle(Pg.Team).CastleAudioHelper.GetCastleSource());
    }

    public virtual void TriggerAnimation(ParticleSystem particles = null)
    {

    }

    public virtual void TriggerRevoke(ParticleSystem particles =null)
    {
        // The base revoke only stops the given particles, and does nothing for null.
        particles?.Stop();
    }

   

    //Repair
    public GameObject OnObjectUsedForRepair(GameObject particles)
    {


        // The sphere is centered one unit ahead of the item, the spot OnDrawGizmos marks, with the
        // pickup distance as radius.
        var colliders = Physics.OverlapSphere(transform.position + transform.forward,
            Singleton<SettingsHelper>.Instance.ObjectPickUpDistance).ToList();
        // The team comes from the local player, not from Pg.Team.
        var team = Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team;
        if (colliders == null) return null;
        List<CastleWall> walls = new List<CastleWall>();
        foreach (Collider collider in colliders)
        {
            var temp = collider.gameObject.GetComponent<CastleWall>();
            if (temp != null && temp.GameCastle.Team == team)
            {
                walls.Add(temp);
            }
        }

        GameObject repairEffect = null;
        if (walls.Count() > 0)
        {
            // The effect is parented to the first matching wall, then placed 1.5 units behind the
            // item; null is returned when no wall matches.
            repairEffect = Instantiate(particles, walls[0].transform);
            repairEffect.transform.position = transform.position - 1.5f * transform.forward;
        }

        return repairEffect;

    }



    public void StopRepair(GameObject particles)
    {
        particles?.GetComponent<ParticleSystem>()?.Stop();
    }



    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        Gizmos.DrawWireSphere(transform.position + transform.forward, .3f);

    }

    #endregion
}
