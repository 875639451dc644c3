namespace JallaRia
{
    /// <summary>
    /// Named only by the alias `using Event = JallaRia.Event;` in GamePlayer, which keeps the name
    /// Event from meaning UnityEngine.Event; it holds nothing.
    /// </summary>
    public class Event
    {
    }
}
