/// <summary>
/// The two runes one player of a team brought into the match; a slot is null when empty.
/// </summary>
[System.Serializable]
public class SelectedRunes
{
    public int Team;
    public PlayerRune Rune1;
    public PlayerRune Rune2;
}
