/*
 * Holds GameObject fields and a SiegeWeapons list through a singleton; Start and Update do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceHelper : Singleton<ResourceHelper>
{
    public GameObject Default;
    public GameObject Infantry;
    public GameObject Archer;
    public GameObject Cavalary;
    public GameObject ExplodeBody;
    public List<GameObject> SiegeWeapons;
    void Start()
    {

    }
    void Update()
    {

    }
}
