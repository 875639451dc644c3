/// <summary>
/// A chosen rune in play: the object it targets (a type name, or a catch-all such as
/// "AllObjects") and the modifier it applies.
/// </summary>
[System.Serializable]
public class PlayerRune
{
    public string Object;
    public XModifier Modifier;
}
