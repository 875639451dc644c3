using System;
using System.Collections.Generic;

/// <summary>
/// The whole game balance, held by GameScenario: castle, object and unit declarations, player
/// stats, economy and timings (seconds).
/// </summary>
[Serializable]
public class XGameScenario
{
    public XCastle Castle = new XCastle();
    public List<XItem> ObjectDeclarations = new List<XItem>();
    public List<XGamePlayer> Players = new List<XGamePlayer>();
    public XUnit Infantry;
    public XUnit Archer;
    public XUnit Cavalary;
    public XUnit SiegeWeapon;
    public float InitialCoin;
    public float TutorialInitialCoin;
    public float PassiveIncome;
    public float PassiveIncomePeriod;
    /// <summary>
    /// Percentage of a killed unit's price paid to the other team.
    /// </summary>
    public float ActiveIncomePercentage;
    public float ObjectUpgradeTime;
    public float ObjectSellTime;
    public float SurrenderVoteTime;
    public float SurrenderCooldownTime;
    /// <summary>
    /// Countdown before a match starts.
    /// </summary>
    public int CoolDownTime;
}
