using System;
using System.Collections.Generic;

/// <summary>
/// The goods a castle object refuses at one of its levels (an entry of XItem.BlockedObjects).
/// </summary>
[Serializable]
public class XBlockedObjects
{
    public List<XItemTypes> Objects = new List<XItemTypes>();
}
