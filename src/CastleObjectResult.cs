using System;

/// <summary>
/// One input or output of a production process: the type, state and count of goods. An output of
/// Type None changes the good's state in place instead of replacing it.
/// </summary>
[Serializable]
public class CastleObjectResult
{
    public XItemTypes Type;
    public ProductionGoodState State;
    public int Amount;
}
