/// <summary>
/// The panel shown while the party searches for a match; cancelling the search hides it.
/// </summary>
public class MatchPanel : UIWindow
{
}
