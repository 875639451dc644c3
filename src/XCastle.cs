using System;
using System.Collections.Generic;

/// <summary>
/// The castle part of the game scenario: its health and repair rate, and the objects placed in
/// each team's castle at start.
/// </summary>
[Serializable]
public class XCastle
{
    public float Health;
    public float TutorialHealth;
    public float RepairAmountPerSecond;
    public List<XCastleObject> Objects = new List<XCastleObject>();
}
