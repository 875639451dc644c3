/*
 * Production queue entries: QueueData records a unit type, team and nickname, and
 * SiegeWeaponQueueData records only a team.
 */
using QFSW.QC;
using System;
using UnityEngine;

[System.Serializable]
public class QueueData
{
    [SerializeField]
    public UnitTypes UnitType;
    [SerializeField]
    public string NickName;
    [SerializeField]
    public int Team;
    public QueueData()
    {
    }
    public QueueData(UnitTypes type, int team)
    {
        UnitType = type;
        Team = team;
    }
}
public class SiegeWeaponQueueData
{
    public int Team;
    public SiegeWeaponQueueData(int team)
    {
        Team = team;
    }
}
