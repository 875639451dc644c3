using System;
using System.Collections.Generic;

/// <summary>
/// Stat multipliers of one unit level, one entry per equipment type.
/// </summary>
[Serializable]
public class XUnitLevel
{
    public List<XLevelProperties> Properties = new List<XLevelProperties>();
}
