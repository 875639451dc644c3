/*
 * Small serializable data types. Position holds three float coordinates and also serves as a
 * rotation elsewhere. Most XItem subclasses here add no members; XResource adds a resource type.
 * XTeam pairs a team number with a balance.
 */
using Mirror;
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class Position {

    [field: SerializeField] public float XPos { get; set; }
    [field: SerializeField] public float YPos { get; set; }
    [field: SerializeField] public float ZPos { get; set; }


    /// <summary>
    /// Leaves all three coordinates at zero.
    /// </summary>
    public Position()
    {
       
    }

    public Position(float x , float y , float z)
    {
        this.XPos = x;
        this.YPos = y;
        this.ZPos = z;
    }
}

[Serializable]
public class XResource : XItem
{
    [field : SerializeField] public XResourceTypes ResourceType { get; set; }
}
[Serializable]
public class XOven : XItem
{
}

[Serializable]
public class XTrash : XItem
{
}
[Serializable]
public class XStable : XItem
{
}


[Serializable]
public class XHanger : XItem
{
}

public class XTeam
{
    public int Team { get; set; }
    public float Balance { get; set; }
}
