using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Backend;
using Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A fresh start for one test: the start's host on free local ports, with its own working
    /// folder (PlayerPrefs, language cache).
    /// </summary>
    public sealed class World : IDisposable
    {
        public readonly Host Host;
        private readonly string _previousDirectory = Environment.CurrentDirectory;

        public World(Action<Settings> configure = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            Steamworks.SteamStandIn.Reset();
            UnityEngine.PlayerPrefs.FilePath = Path.Combine(folder, "playerprefs.json");
            var settings = new Settings { BackendPort = FreePort(), LobbyPort = FreePort() };
            configure?.Invoke(settings);
            Host = new Host(settings);
        }

        /// <summary>
        /// Boots the game server of a game record as the backend starts it, then hands the client
        /// over as the lobby does (the match's address, its type, the player's role) and waits until
        /// the match is loaded.
        /// </summary>
        public void JoinMatch(BackendGame game, PlayerType role, Action server = null)
        {
            Host.Backend.Games.Add(game);
            GameServerSetup.Start(Host, game.GameId);
            server?.Invoke();
            Assert.True(Host.WaitFor(() => game.Status == "OPENED", 10f));
            var helper = CPlayerHelper.Instance;
            helper.Game.SERVER_ADDRESS = game.Address;
            helper.Game.SERVER_PORT = game.Port;
            helper.Game.GameType = (GameTypes)Enum.Parse(typeof(GameTypes), game.Type);
            helper.Player.Type = role;
            ScreenManager.Instance.Open(Screens.GAME);
            Assert.True(Host.WaitFor(() => CPlayerHelper.GameIsLoadad(), 20f));
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Host.Stop();
            Environment.CurrentDirectory = _previousDirectory;
        }
    }
}
