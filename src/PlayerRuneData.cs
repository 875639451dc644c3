/// <summary>
/// The rune preset saved per role in PlayerPrefs: the ids of the two chosen runes, -1 for none.
/// </summary>
[System.Serializable]
public class PlayerRuneData
{
    public PlayerType Type;
    public int Rune1 = -1;
    public int Rune2 = -1;
}
