/*
 * An Item holding a resource level and production-goods list, with no behaviour.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class OreSource : Item
{
    [SerializeField] private ResourceLevel _level;
    public List<ProductionGood> Resource = new List<ProductionGood>();
}
