/*
 * Runs the match server through the World host and checks the match state it builds. Each test
 * boots the host and adds a BackendGame whose Players field is the JSON made by Roster. The server
 * is then started in one of two ways: directly with GameServerSetup.Start, or through JoinMatch,
 * which also signs in, waits for the lobby and joins as a client. Tests read the live match
 * through the TeamHelper, EconomyHelper, COHelper and CPlayerHelper singletons. They move time
 * forward with Wait or WaitFor, so each assertion runs only after its polled condition holds or
 * the span has passed. Each test owns one World and disposes it with using.
 */
using System;
using System.Linq;
using Backend;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameServerTests
    {
        /// <summary>
        /// Registers a game with id 41, a new Guid and a port from World.FreePort in the host's
        /// backend list. The same GameId is what GameServerSetup.Start receives, so the two must
        /// match.
        /// </summary>
        private static BackendGame AddGame(World world, string type, string players)
        {
            var game = new BackendGame
            {
                GameId = 41, Guid = Guid.NewGuid().ToString(), Type = type, Port = World.FreePort(), Players = players
            };
            world.Host.Backend.Games.Add(game);
            return game;
        }

        /// <summary>
        /// Turns the tuples into the JSON array stored in BackendGame.Players. Each entry gets the
        /// nickname "P" plus its id and the single rune 1, so ("100", 0, Commander) becomes SteamId
        /// "100", NickName "P100", Team 0, Role Commander.
        /// </summary>
        private static string Roster(params (string steamId, int team, PlayerType role)[] players)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(players.Select(x => new
            {
                SteamId = x.steamId, NickName = "P" + x.steamId, Team = x.team, Role = x.role, Runes = new[] { 1 }
            }));
        }

        [Fact]
        public void GameServerBootsBuildsCastlesAndOpens()
        {
            using var world = new World();
            world.Host.Boot();
            var game = AddGame(world, "PVP", Roster(("100", 0, PlayerType.Commander), ("200", 1, PlayerType.Commander)));

            // Starts the server with no client joining; the game record is then polled for up to
            // 10 seconds until its Status reads OPENED.
            GameServerSetup.Start(world.Host, game.GameId);

            Assert.True(world.Host.WaitFor(() => game.Status == "OPENED", 10f));
            // Once opened, both roster entries are players, team 1's castle has 1000 health and
            // one opponent, team 0 starts with 500 coins and owns a Ballista object.
            Assert.Equal(2, Singleton<TeamHelper>.Instance.Players.Count);
            var castle = TeamHelper.GetCastle(1);
            Assert.Equal(1000f, castle.Health);
            Assert.Single(castle.Opponents);
            Assert.Equal(500, (int)Singleton<EconomyHelper>.Instance.Economy[0].Coin);
            Assert.NotNull(COHelper.Get(0, XItemTypes.Ballista));
        }

        [Fact]
        public void TutorialStartsWithShortCooldownAndWoundedCastle()
        {
            using var world = new World();
            world.Host.Boot();
            // The tutorial pairs the player with a roster entry whose id is "0", on team 1.
            var game = AddGame(world, "Tutorial", Roster(("100", 0, PlayerType.Commander), ("0", 1, PlayerType.Commander)));

            GameServerSetup.Start(world.Host, game.GameId);

            Assert.True(world.Host.WaitFor(() => game.Status == "OPENED", 10f));
            // In a tutorial the castles start at 250 and 300 instead of 1000, team 1 has 1000
            // coins, and team 0's castle cooldown has to end within 3.5 seconds.
            Assert.Equal(250f, TeamHelper.GetCastle(0).Health);
            Assert.Equal(300f, TeamHelper.GetCastle(1).Health);
            Assert.Equal(1000, (int)Singleton<EconomyHelper>.Instance.Economy[1].Coin);
            Assert.True(world.Host.WaitFor(() => TeamHelper.GetCastle(0).CoolDownIsEnded, 3.5f));
        }

        /// <summary>Signs in, boots the match's server for the roster and joins it as the given role of team 0.</summary>
        private static BackendGame JoinMatch(World world, string type, PlayerType role, params (string steamId, int team, PlayerType role)[] others)
        {
            // The local Steam id is seeded in the backend with PlayedTutorial = 1, so the player
            // signs in as one who has already played the tutorial.
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            world.Host.Backend.Players[me] = new BackendPlayer { SteamId = me, PlayedTutorial = 1 };
            world.Host.Boot();
            // Joining is attempted only once the lobby scene is active.
            Assert.True(world.Host.WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScene", 10f));
            var game = new BackendGame
            {
                GameId = 41, Guid = Guid.NewGuid().ToString(), Type = type, Port = World.FreePort(),
                Players = Roster(new[] { (me, 0, role) }.Concat(others).ToArray())
            };
            world.JoinMatch(game, role);
            return game;
        }

        [Fact]
        public void PlayerJoinsAndLoadsTheMatch()
        {
            using var world = new World();
            JoinMatch(world, "PVP", PlayerType.Commander, ("200", 1, PlayerType.Commander));

            // The server-side player must match its roster entry: team 0, Commander, max health
            // 240 to three decimals, online, and found under its team and role.
            var player = CPlayerHelper.Instance.Player.PlayerServerObject;
            Assert.Equal(0, player.Team);
            Assert.Equal(PlayerType.Commander, player.Type);
            Assert.Equal(240f, player.MaxHealth, 3);
            var me = Singleton<TeamHelper>.Instance.Players.Single(x => x.SteamId == player.SteamId);
            Assert.True(me.PlayerIsOnline);
            Assert.Same(player, TeamHelper.GetPlayer(0, PlayerType.Commander));
            // The client-side player object is parented under the server-side one.
            Assert.Equal(CPlayerHelper.Instance.Player.PlayerClientObject.transform.parent, player.transform);
        }

        [Fact]
        public void CastleFallingEndsTheMatchAndTheServerQuits()
        {
            using var world = new World();
            var game = JoinMatch(world, "PVP", PlayerType.Commander, ("200", 1, PlayerType.Commander));
            var unlocked = new System.Collections.Generic.List<Achievements>();
            EventManager.SubscribeLocal<Achievements>(LocalActionTypes.Achievement, unlocked.Add);

            // A PVP castle starts at 1000 health, so 5000 damage makes team 1's castle fall and
            // team 0, the player's team, win.
            TeamHelper.GetCastle(1).TakeDamage(5000, false);
            world.Host.Wait(1f);

            Assert.True(game.Ended);
            Assert.Contains(Achievements.Commander_1_game_win, unlocked);
            // The win reaches the backend: the local player's seeded record has WinCount 1
            // afterwards.
            Assert.Equal(1, world.Host.Backend.Players[CPlayerHelper.Instance.Player.SteamId.ToString()].WinCount);
            // The ServerWorld is still present one second after the end and gone eight seconds
            // later; no quit is requested and the client stays in GameScene.
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ServerWorld>());
            world.Host.Wait(8f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<ServerWorld>());
            Assert.False(world.Host.QuitRequested);
            Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TeamWithNobodyOnlineLoses()
        {
            using var world = new World();
            // Team 0 is the local player plus "300", an Engineer who never connects; "200" leads
            // team 1.
            var game = JoinMatch(world, "PVP", PlayerType.Commander, ("300", 0, PlayerType.Engineer), ("200", 1, PlayerType.Commander));
            var ended = -1;
            EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, team => ended = team);

            // Disconnecting the only connected client leaves no roster member online; within a
            // second the GameEnded event carries team 0 and the game is marked ended.
            Mirror.NetworkClient.Disconnect();
            world.Host.Wait(1f);

            Assert.Equal(0, ended);
            Assert.True(game.Ended);
            // The client shows its connection panel, and none of the players is online.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), x => x.name.StartsWith("ConnectionPanel"));
            Assert.False(Singleton<TeamHelper>.Instance.Players.Any(x => x.PlayerIsOnline));
            // The backend holds achievement entries for all three roster ids, including the two
            // that were never connected.
            Assert.Equal(new[] { "200", "300", CPlayerHelper.Instance.Player.SteamId.ToString() }.OrderBy(x => x),
                world.Host.Backend.Achievements.Keys.OrderBy(x => x));

            // The client retries every ReconnectTimeout (3 s) and is back in while the server still runs.
            world.Host.Wait(4f);
            // Back in, the local player is online again and the connection panel is gone.
            Assert.True(Singleton<TeamHelper>.Instance.Players.Single(x => x.SteamId == CPlayerHelper.Instance.Player.SteamId.ToString()).PlayerIsOnline);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), x => x.name.StartsWith("ConnectionPanel"));
        }
    }
}
