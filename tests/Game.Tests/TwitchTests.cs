/*
 * Exercises the Twitch link: the settings toggle storing and deleting OAuth tokens against the
 * local Twitch server in TwitchSetup, failures on a changed client secret and an unreachable host,
 * and, in a match, the team channel, the refreshed token, chat commands and poll-chosen gates.
 * StreamMatch holds the shared setup: a player who already played the tutorial boots, links
 * Twitch, and joins a two-team match as team 0's Commander through World.JoinMatch. Its server
 * callback runs after the game server starts and before the match is awaited as opened, so a test
 * can change the Twitch server or subscribe to events first.
 */
using System;
using System.Linq;
using Backend;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class TwitchTests
    {
        private static void ToLobby(World world)
        {
            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "LobbyScene", 10f));
        }

        [Fact]
        public void LinkSavesTheTokensAndToggleOffDeletesThem()
        {
            using var world = new World();
            world.Host.Boot();
            ToLobby(world);
            // Setting isOn on a Unity Toggle invokes its onValueChanged, so the assignments below
            // drive linking and unlinking as a click would.
            var toggle = Singleton<LobbyUIManager>.Instance._settingsWindow.GeneralSettings._twitchToggle;

            toggle.isOn = true;

            Assert.True(world.Host.WaitFor(() => PlayerPrefs.HasKey("access_token"), 10f));
            var token = PlayerPrefs.GetString("access_token");
            // The saved access token must be one that the local Twitch server issued, for the user
            // whose login is streamer.
            Assert.Equal("streamer", TwitchSetup.Server.AccessTokens[token].User.Login);
            Assert.Equal(token, CPlayerHelper.Instance.Twitch.AccessToken);
            Assert.True(TwitchSetup.Server.RefreshTokens.ContainsKey(PlayerPrefs.GetString("refresh_token")));
            Assert.True(Singleton<TwitchConnector>.Instance.TwitchConnected);

            toggle.isOn = false;

            // The keys are checked at once, with no wait, so unlinking must delete them within the
            // toggle change itself.
            Assert.False(PlayerPrefs.HasKey("access_token"));
            Assert.False(PlayerPrefs.HasKey("refresh_token"));

            // The application's secret changed on Twitch's side: the exchange fails and nothing is linked.
            TwitchSetup.Server.ClientSecret = "changed";
            toggle.isOn = true;
            // A fixed 3 s wait, because there is no success to wait for when the exchange fails.
            world.Host.Wait(3f);
            Assert.False(Singleton<TwitchConnector>.Instance.TwitchConnected);
            Assert.False(PlayerPrefs.HasKey("access_token"));

            // Twitch can't be reached: a sign-in opened three times, and the users check says so.
            var connector = Singleton<TwitchConnector>.Instance;
            // The private URL fields are set through reflection to port 1 on loopback, so every
            // request to them fails.
            Field("twitchAuthUrl").SetValue(connector, "http://127.0.0.1:1/oauth2/authorize");
            Field("twitchUsersUrl").SetValue(connector, "http://127.0.0.1:1/helix/users");
            // Three sign-ins, each followed by 1 s, must not link anything while Twitch is
            // unreachable.
            for (var i = 0; i < 3; i++)
            {
                connector.OpenConnectUrl();
                world.Host.Wait(1f);
            }

            var failed = false;
            // The token saved before unlinking is checked against the unreachable users URL; the
            // last argument is the failure callback the test waits on.
            connector.CheckConnected(token, "", null, () => failed = true);
            Assert.True(world.Host.WaitFor(() => failed, 5f));
        }

        private static System.Reflection.FieldInfo Field(string name)
        {
            // GetField returns null for an unknown name, and the SetValue calls above would then
            // throw.
            return typeof(TwitchConnector).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        }

        /// <summary>A linked player joins a PVP match as team 0's Commander.</summary>
        private static BackendGame StreamMatch(World world, string type = "PVP", Action server = null)
        {
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            // PlayedTutorial = 1 keeps sign-in from forcing the tutorial, as PlayedTutorial = 0
            // does in TutorialTests.
            world.Host.Backend.Players[me] = new BackendPlayer { SteamId = me, PlayedTutorial = 1 };
            world.Host.Boot();
            ToLobby(world);
            Singleton<LobbyUIManager>.Instance._settingsWindow.GeneralSettings._twitchToggle.isOn = true;
            Assert.True(world.Host.WaitFor(() => PlayerPrefs.HasKey("access_token"), 10f));

            // Two players: this user on team 0 and a player with SteamId 200 on team 1, both Role
            // 4; FreePort picks an unused loopback port for the game server.
            var game = new BackendGame
            {
                GameId = 41, Guid = Guid.NewGuid().ToString(), Type = type, Port = World.FreePort(),
                Players = "[{\"SteamId\":\"" + me + "\",\"NickName\":\"Me\",\"Team\":0,\"Role\":4,\"Runes\":[1]},"
                    + "{\"SteamId\":\"200\",\"NickName\":\"Other\",\"Team\":1,\"Role\":4,\"Runes\":[1]}]"
            };
            world.JoinMatch(game, PlayerType.Commander, server);
            return game;
        }

        [Fact]
        public void StreamerConnectsTheTeamChannel()
        {
            using var world = new World();
            StreamMatch(world);

            // Only team 0's castle connects, because only this user linked Twitch.
            Assert.True(world.Host.WaitFor(() => TeamHelper.GetCastle(0).IsTwitchConnected, 10f));
            Assert.Equal("streamer", TwitchManager.Get(0).Irc.Channel);
            Assert.True(CPlayerHelper.Instance.Player.PlayerServerObject.IsTwitchConnected);
            Assert.False(TeamHelper.GetCastle(1).IsTwitchConnected);
            // The token is refreshed before the call: the channel goes on with the fresh one.
            var bearer = TwitchManager.Get(0).Irc.Bearer;
            // The bearer differs from the saved access token yet is known to the local server,
            // which shows a refresh ran before the channel connected.
            Assert.NotEqual(PlayerPrefs.GetString("access_token"), bearer);
            Assert.True(TwitchSetup.Server.AccessTokens.ContainsKey(bearer));

            // A poll shown says so; the channel disconnected connects again.
            var parser = TwitchManager.Get(0);
            var shown = false;
            // The callback after the duration sets shown, so the wait passes only once the poll is
            // displayed.
            parser.ShowPoll("Which gate?", 15, () => shown = true, null, "F1", "F2");
            Assert.True(world.Host.WaitFor(() => shown, 5f));
            parser.Disconnect();
            string error = null;
            var again = false;
            // The error message from the failure callback is passed as the assert message, so a
            // failed reconnect reports why.
            parser.Connect(parser.Connector, 0, bearer, PlayerPrefs.GetString("refresh_token"), () => again = true, e => error = e.Message);
            Assert.True(world.Host.WaitFor(() => again, 5f), error);
        }

        [Fact]
        public void AnExpiredRefreshTokenLeavesTheChannelOffAndSaysSo()
        {
            using var world = new World();
            var errors = new System.Collections.Generic.List<string>();
            StreamMatch(world, server: () =>
            {
                // Clearing the refresh tokens before the match opens makes the refresh fail;
                // subscribing in the same callback catches the error raised during the start.
                TwitchSetup.Server.RefreshTokens.Clear();
                EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, x => errors.Add(x.Message));
            });

            Assert.True(world.Host.WaitFor(() => errors.Count > 0, 10f));
            // Single requires exactly one error, with that message.
            Assert.Equal("can not retrive refresh token", errors.Single());
            Assert.False(CPlayerHelper.Instance.Player.PlayerServerObject.IsTwitchConnected);
            // A null Irc.Channel shows the channel never joined.
            Assert.Null(TwitchManager.Get(0).Irc.Channel);
        }

        [Fact]
        public void TutorialNeverConnectsTwitch()
        {
            using var world = new World();
            StreamMatch(world, "Tutorial");
            // A fixed 3 s wait, since a tutorial match should do nothing to wait for.
            world.Host.Wait(3f);

            Assert.False(TwitchManager.Get(0).IsActivated);
            Assert.False(TeamHelper.GetCastle(0).IsTwitchConnected);
            Assert.False(CPlayerHelper.Instance.Player.PlayerServerObject.IsTwitchConnected);
        }

        [Fact]
        public void AttackInChatNamesTheNextMinion()
        {
            using var world = new World();
            StreamMatch(world);
            Assert.True(world.Host.WaitFor(() => TeamHelper.GetCastle(0).IsTwitchConnected, 10f));

            // Three attack commands in different case and with extra text; the test expects a
            // single nickname held, and the one given to the unit is viewer1's, the last sent.
            TwitchSetup.Chat("streamer", "viewer2", "!Attack");
            TwitchSetup.Chat("streamer", "viewer3", "!attack now");
            TwitchSetup.Chat("streamer", "viewer1", "!attack");
            // After the first nickname appears, one more second lets all three lines be processed
            // before Single is checked.
            Assert.True(world.Host.WaitFor(() => Singleton<NickNameHelper>.Instance.NickNames.Count > 0, 5f));
            world.Host.Wait(1f);
            Assert.Single(Singleton<NickNameHelper>.Instance.NickNames);
            var wear = TeamHelper.GetCastle(0).Waypoints.First(x => x.Type == WaypointType.Wear);
            // The next unit stands at the waypoint one order before Wear; with Wear at order 3 it
            // is the unit at order 2.
            var next = TeamHelper.GetCastle(0).Waypoints.First(x => x.Order == wear.Order - 1).Unit;
            // Fall(0) makes the units of team 0 advance; the next unit must reach Wear named
            // viewer1, and that use empties the nickname list.
            Singleton<UnitManager>.Instance.Fall(0);

            Assert.True(world.Host.WaitFor(() => wear.Unit == next, 5f));
            Assert.Equal("viewer1", next.GetComponent<Unit>().NickName);
            Assert.Empty(Singleton<NickNameHelper>.Instance.NickNames);
        }

        [Fact]
        public void PollVotesChooseTheTeamsGate()
        {
            using var world = new World();
            // The second level has two rows, one pair that both teams share; it comes after the first level's timeout.
            world.Host.Backend.DesicionGates.RemoveRange(6, 2);
            StreamMatch(world);
            var gates = Singleton<DesicionGatesHelper>.Instance;
            // Two gate levels, 1 and 25, so a first poll opens early and a second follows the
            // first one's timeout.
            gates.GateLevels = new System.Collections.Generic.List<int> { 1, 25 };
            Assert.True(world.Host.WaitFor(() => TwitchSetup.Server.Polls.Count == 1, 30f));
            var options = gates.CurrentGates[0].Select(x => x.ID).ToList();

            // Votes are F2, F2, F1 from viewer2 again, then F1. The test expects options[1], the
            // F2 gate, which holds only if viewer2's first vote counts: F2 2 to F1 1, where the
            // later vote would give F1 2 to 1.
            TwitchSetup.Chat("streamer", "viewer1", "F2");
            TwitchSetup.Chat("streamer", "viewer2", "F2");
            TwitchSetup.Chat("streamer", "viewer2", "F1");
            TwitchSetup.Chat("streamer", "viewer3", "F1");

            Assert.True(world.Host.WaitFor(() => gates.SelectedGates.Any(x => x.Team == 0), 20f));
            Assert.Equal(options[1], gates.SelectedGates.Single(x => x.Team == 0).Id);
            // The first poll must be TERMINATED once its gate is chosen.
            Assert.Equal("TERMINATED", TwitchSetup.Server.Polls[0].Status);

            // The next level's poll ends in a tie (no votes): one of its two gates at random.
            Assert.True(world.Host.WaitFor(() => TwitchSetup.Server.Polls.Count == 2, 40f));
            // The options are read again for the second level's poll.
            options = gates.CurrentGates[0].Select(x => x.ID).ToList();
            Assert.True(world.Host.WaitFor(() => gates.SelectedGates.Count(x => x.Team == 0) == 2, 20f));
            // With no votes cast, either of the two gates is accepted.
            Assert.Contains(gates.SelectedGates.Last(x => x.Team == 0).Id, options);
            // Team 1 gets its own gate of the shared pair at the timeout.
            Assert.True(world.Host.WaitFor(() => gates.SelectedGates.Count(x => x.Team == 1) == 2, 10f));
        }
    }
}
