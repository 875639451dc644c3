/*
 * Boots the game's host against a local backend and checks where sign-in leads: to the lobby with
 * the profile filled in, straight into a running match listed for this Steam user, or nowhere when
 * Steam reports it is not running. Each test builds its own World and disposes it through using,
 * so state from one boot does not carry into the next.
 */
using System;
using Backend;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInLoadsProfileAndOpensLobby()
        {
            using var world = new World();
            world.Host.Boot();

            // WaitFor returns a bool within the 10 s bound, so a lobby that never loads fails the
            // assert instead of blocking the test.
            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "LobbyScene", 10f));
            var player = CPlayerHelper.Instance.Player;
            Assert.False(string.IsNullOrEmpty(player.SessionId));
            // The team must come from the backend's player record, which is keyed by the Steam id
            // as a string.
            Assert.Equal(world.Host.Backend.Players[player.SteamId.ToString()].TeamId, player.TeamId);
            Assert.Equal("USD", player.Currency);
            Assert.Equal(world.Host.Settings.LobbyPort, CPlayerHelper.Instance.Lobby.SERVER_PORT);
            Assert.Equal("Play", LocalizationHelper.Instance.GetTranslation("PLAY"));
        }

        [Fact]
        public void RunningGameLeadsToGameScreen()
        {
            using var world = new World();
            var steamId = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            // An OPENED record that lists this user must make sign-in skip the lobby; per the
            // assertions below, the record's Role 4 must come out as PlayerType.Commander and its
            // Port 7800 as the game's server port.
            world.Host.Backend.Games.Add(new BackendGame
            {
                GameId = 7, Status = "OPENED", Type = "PVE", Port = 7800,
                Players = "[{\"SteamId\":\"" + steamId + "\",\"Role\":4}]"
            });
            world.Host.Boot();

            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "GameScene", 10f));
            Assert.Equal(7800, CPlayerHelper.Instance.Game.SERVER_PORT);
            Assert.Equal(PlayerType.Commander, CPlayerHelper.Instance.Player.Type);
            Assert.Equal(GameTypes.PVE, CPlayerHelper.Instance.Game.GameType);
        }

        [Fact]
        public void WithoutSteamTheChainDoesNotStart()
        {
            // The variable is process-wide, so the finally block clears it; otherwise Steam would
            // stay off for every later test.
            Environment.SetEnvironmentVariable("STEAM_RUNNING", "0");
            try
            {
                using var world = new World();
                world.Host.Boot();
                world.Host.Wait(3f);

                Assert.Empty(world.Host.Backend.Sessions);
                Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STEAM_RUNNING", null);
            }
        }
    }
}
