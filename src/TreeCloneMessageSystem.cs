/*
 * Groups wall GameObjects with the RayFire rigid pieces that belong to each one; WallList starts
 * with an empty list.
 */
using RayFire;
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class WallList
{
    [UnityEngine.SerializeField]
    public List<WallFragment> Walls;
    public WallList()
    {
        Walls = new List<WallFragment>();
    }
}
[System.Serializable]
public class WallFragment
{
    [SerializeField]
    public GameObject Wall;
    [SerializeField]
    public List<RayfireRigid> Objects;
}
