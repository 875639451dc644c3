using System;
using System.Collections.Generic;

/// <summary>
/// Production recipe of a castle object: the goods it accepts (Inputs), the good a player must hold
/// to work it (RequiredGood, None for nothing), what it makes (Outputs), how a put good combines
/// with the one inside, and whether a put good is hidden or kept in the player's hand.
/// </summary>
[Serializable]
public class CastleObjectProcess
{
    public XItemTypes RequiredGood;
    public List<CastleObjectResult> Inputs = new List<CastleObjectResult>();
    public List<CastleObjectResult> Outputs = new List<CastleObjectResult>();
    public XItemTypes CombineWith;
    public bool CombineMainItem;
    public bool KeepObjectInHand;
    public bool HideObjectOnPut;
}
