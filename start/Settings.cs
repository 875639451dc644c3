using System;

namespace Start
{
    /// <summary>
    /// Where the start's services listen: the backend stand-in and the lobby server, on this machine.
    /// </summary>
    public class Settings
    {
        public int BackendPort = 5080;
        public int LobbyPort = 7777;
        public int PlayedTutorial;
        /// <summary>The Twitch stand-in's HTTP and chat ports and the redirect registered for the game (0: a free port).</summary>
        public int TwitchPort;
        public int TwitchIrcPort;
        public int TwitchRedirectPort;
        /// <summary>The login signed in to Twitch in the player's browser.</summary>
        public string TwitchUser = "streamer";

        public static Settings FromEnvironment()
        {
            var settings = new Settings();
            settings.BackendPort = Read("BACKEND_PORT", settings.BackendPort);
            settings.LobbyPort = Read("LOBBY_PORT", settings.LobbyPort);
            settings.PlayedTutorial = Read("PLAYED_TUTORIAL", settings.PlayedTutorial);
            settings.TwitchPort = Read("TWITCH_PORT", settings.TwitchPort);
            settings.TwitchIrcPort = Read("TWITCH_IRC_PORT", settings.TwitchIrcPort);
            settings.TwitchRedirectPort = Read("TWITCH_REDIRECT_PORT", settings.TwitchRedirectPort);
            settings.TwitchUser = Environment.GetEnvironmentVariable("TWITCH_USER") ?? settings.TwitchUser;
            return settings;
        }

        private static int Read(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out var value) ? value : fallback;
        }
    }
}
