/// <summary>
/// Anvil upgrade levels, as CastleObject.Level counts them.
/// </summary>
public enum Level
{
    Basic = 0,
    Intermediate = 1,
    Advance = 2
}
