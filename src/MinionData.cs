/*
 * Mirror message carrying one unit's id, type and equipment list.
 */
using Mirror;
using System.Collections.Generic;

public class MinionData : NetworkMessage
{
    public string UnitId;
    public UnitTypes Type;
    public List<XEquipment> Equipments;
}
