/*
 * Repairs or explodes one randomly chosen destroyable wall of a castle and plays the castle-damage
 * sound for each explosion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Detonator : MonoBehaviour
{
    public GameObject WallsContainer;


    public List<CastleWall> Walls;

    public List<CastleWall> ChoosenWalls = new List<CastleWall>();

    [SerializeField] public List<WallList> States = new List<WallList>();

    public int Team;

    void Start()
    {
        WallsContainer = GetComponentInChildren<WallsContainer>().gameObject;
        // Only walls marked Destroyable are collected, once, at start.
        Walls = WallsContainer.GetComponentsInChildren<CastleWall>().Where(x => x.Destroyable).ToList();
        Team = GetComponent<Castle>().Team;
    }

    public void Repair()
    {
        // Sorting by new GUIDs shuffles the walls. If no wall is exploded, nothing happens.
        var wall = Walls.Where(x => x.IsExploded).OrderBy(x => Guid.NewGuid()).FirstOrDefault();
        if (wall != null)
        {
            wall.Repair();
        }
    }

    public void ExplodeWalls(List<int> walls)
    {
        // Explodes one random intact wall per call. The sound plays only when such a wall exists.
        var wall = Walls.Where(x => !x.IsExploded).OrderBy(x => Guid.NewGuid()).FirstOrDefault();
        if (wall != null)
        {
            wall.Explode();
            PlayBombSFX();
        }
    }

    private void PlayBombSFX()
    {
        AudioSource audioSource;
        var audioHelper = CTeamHelper.GetTeamCastle(Team).CastleAudioHelper;

        // Uses the castle audio source for the local player's own castle, and the war source for
        // an enemy castle.
        if (Team == Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team)
        {
            audioSource = audioHelper.GetCastleSource();
        }
        else
        {
            audioSource = audioHelper.GetWarSource();
        }

        Singleton<AudioManager>.Instance.PlaySFX(AudioKey.CastleDamage, audioSource);
    }

}
