/// <summary>
/// Named only by a `using static Game;` in RuneHelper; it holds nothing.
/// </summary>
public static class Game
{
}
