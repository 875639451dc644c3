/// <summary>
/// Event arguments of the Twitch chat client (TwitchIrc).
/// </summary>
public static class Irc
{
    /// <summary>
    /// A chat line: who sent it and what it says.
    /// </summary>
    public class ChannelMessageEventArgs
    {
        public string From;
        public string Message;
    }

    /// <summary>
    /// Someone joined the channel.
    /// </summary>
    public class UserJoinedEventArgs
    {
    }

    /// <summary>
    /// Someone left the channel.
    /// </summary>
    public class UserLeftEventArgs
    {
    }
}
