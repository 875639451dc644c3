using System;

/// <summary>
/// Where a world-space indicator sits next to its object: the side and a screen offset in pixels.
/// </summary>
[Serializable]
public class XUI
{
    public UIPosition Position;
    public float OffsetX;
    public float OffsetY;
}
