using System.Collections.Generic;

/// <summary>
/// A team's surrender vote: whether one is running, the votes cast, and the cooldown left
/// before the team may start another.
/// </summary>
[System.Serializable]
public class SurrenderData
{
    public int Team;
    public bool IsStarted;
    public float CooldownLeft;
    public List<PlayerVote> Votes = new List<PlayerVote>();
}
