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

        public static Settings FromEnvironment()
        {
            var settings = new Settings();
            settings.BackendPort = Read("BACKEND_PORT", settings.BackendPort);
            settings.LobbyPort = Read("LOBBY_PORT", settings.LobbyPort);
            return settings;
        }

        private static int Read(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out var value) ? value : fallback;
        }
    }
}
