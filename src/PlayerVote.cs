/// <summary>
/// One player's answer in a surrender vote: Choice 1 is surrender, 0 is defend.
/// </summary>
[System.Serializable]
public class PlayerVote
{
    public string PlayerId;
    public int Choice;
}
