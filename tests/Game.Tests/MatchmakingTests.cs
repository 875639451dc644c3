/*
 * Drives a signed-in lobby through its buttons and through calls made as remote players, then
 * checks what matchmaking leaves behind: the lobby room's status, the loading text, the games the
 * backend records and the scene the player lands in. Each test opens its own world with
 * LobbyTests.SignIntoLobby inside a using. Games are awaited by polling Backend.Games with WaitFor
 * under a time limit, and each game's Players JSON is turned into team entries by Players.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// From the lobby's Play to the backend's game record, the game server and the player in GameScene.
    /// </summary>
    public class MatchmakingTests
    {
        /// <summary>
        /// Looked up again on every read from the player's current TeamId, so each assertion sees
        /// the room as it is then; after the move to a game it is null.
        /// </summary>
        private static LobbyRoom Team => LobbyRoomHelper.Get(CPlayerHelper.Instance.Player.TeamId);

        private static List<PlayerTeamData> Players(Backend.BackendGame game)
        {
            // The backend keeps the players as JSON text, so every check on teams, names or roles
            // goes through this parse.
            return JsonConvert.DeserializeObject<List<PlayerTeamData>>(game.Players);
        }

        [Fact]
        public void PvpSearchWithoutOpponentFallsBackToADisguisedCpuGame()
        {
            using var world = LobbyTests.SignIntoLobby();
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyUIManager.OnPlay", null);
            Assert.Equal(RoomStatus.LOOKING_FOR_GAME, Team.Status);
            Assert.Equal("Looking for an opponent", LoadingHelper.Instance.CurrentLoading.ContentText.text);

            // Nobody else searches, so the only game that can appear is the fallback, and it must
            // come within 32 s.
            Assert.True(world.Host.WaitFor(() => world.Host.Backend.Games.Count == 1, 32f));

            var game = world.Host.Backend.Games[0];
            Assert.Equal("PVE", game.Type);
            // The fallback records a negative difficulty, unlike the 2 a chosen Hard gives below.
            Assert.Contains(game.Difficulty, new[] { -3, -2 });
            var bot = Players(game).Single(x => x.Team == 1);
            // The bot's name comes from bot_names.json, not the Bot_ prefix a chosen PVE bot gets.
            var names = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText("bot_names.json"));
            Assert.Contains(bot.NickName, names);
        }

        [Fact]
        public void PartiesArePairedByTheirCodeOrElseBySize()
        {
            using var world = LobbyTests.SignIntoLobby();
            var eve = world.Host.Remotes.Join("Eve", true);
            var bob = world.Host.Remotes.Join("Bob", true);
            foreach (var name in new[] { "Eve", "Bob" })
            {
                world.Host.Remotes.As(name, "SetReadyStatus", new[] { "true" });
            }

            // Eve's party and this one give the same code: the parties merge and only they are paired.
            world.Host.Remotes.As("Bob", "FindMatch", new[] { "PVP", "0" });
            // Eve sets the code and searches as Private, and the host enters the same code after
            // readying, so the two parties meet on it while Bob's PVP search stays apart.
            world.Host.Remotes.As("Eve", "SetRoomCode", new[] { "654321" });
            world.Host.Remotes.As("Eve", "FindMatch", new[] { "Private", "0" });
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyScene.SetCode", "654321");
            // The party list and Eve's MergeLobby message show the merge happened in the lobby
            // before any game exists.
            Assert.Equal("Eve (Commander)", GameObject.Find("PartyMembers").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Contains(eve.Received, x => x.StartsWith("MergeLobby"));

            Assert.True(world.Host.WaitFor(() => world.Host.Backend.Games.Count == 1, 10f));
            Assert.Equal(new[] { "Player", "Eve" }, Players(world.Host.Backend.Games[0]).Select(x => x.NickName));

            // With no code, a party of one finds another party of one.
            var ann = world.Host.Remotes.Join("Ann", true);
            world.Host.Remotes.As("Ann", "SetReadyStatus", new[] { "true" });
            world.Host.Remotes.As("Ann", "FindMatch", new[] { "PVP", "0" });
            Assert.True(world.Host.WaitFor(() => world.Host.Backend.Games.Count == 2, 10f));
            // Bob and Ann may come in either order, so names are sorted descending ("Bob" before
            // "Ann") before comparing.
            Assert.Equal(new[] { "Bob", "Ann" }, Players(world.Host.Backend.Games[1]).Select(x => x.NickName).OrderByDescending(x => x));
            Assert.Contains("ActivateMatchFound 0", ann.Received);
            Assert.Contains("ActivateMatchFound 0", bob.Received);
        }

        [Fact]
        public void PlayWithNobodyReadyStartsNoSearch()
        {
            using var world = LobbyTests.SignIntoLobby();

            // No player is ready, so after a second the room is still WAITING, with no loading
            // screen and no game.
            world.Host.Click("LobbyUIManager.OnPlay", null);
            world.Host.Click("LobbyScene.StartMatch", null);
            world.Host.Wait(1f);

            Assert.Equal(RoomStatus.WAITING, Team.Status);
            Assert.Null(LoadingHelper.Instance.CurrentLoading);
            Assert.Empty(world.Host.Backend.Games);
        }

        [Fact]
        public void CancelledSearchStopsAndASecondSearchCountsItsTriesAfresh()
        {
            // The leader searches as Armorer beside another machine's Commander, and cancels.
            using var world = LobbyTests.SignIntoLobby();
            world.Host.Remotes.Join("Bob", false);
            // "false" makes the leader Armorer while Bob takes Commander.
            world.Host.Click("LobbyUIManager.OnChangeCharacter", "false");
            world.Host.Remotes.As("Bob", "ChangeType", new[] { "Commander" });
            world.Host.Remotes.As("Bob", "SetReadyStatus", new[] { "true" });
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyUIManager.OnPlay", null);
            world.Host.Wait(10f);

            world.Host.Click("LoadingPrefab.OnCancelClick", null);
            Assert.Equal(RoomStatus.WAITING, Team.Status);
            Assert.True(LoadingHelper.Instance.CurrentLoading == null);

            // Searching again falls back to a CPU game only after all its tries.
            world.Host.Click("LobbyUIManager.OnPlay", null);
            // No game for 24 s, then one within 8 s more: the fallback lands 24 to 32 s after the
            // second Play, as for a fresh search, so the 10 s searched before the cancel were not
            // counted.
            world.Host.Wait(24f);
            Assert.Empty(world.Host.Backend.Games);
            Assert.True(world.Host.WaitFor(() => world.Host.Backend.Games.Count == 1, 8f));
        }

        [Fact]
        public void PveAtTheChosenDifficultyHasOneBotPerHuman()
        {
            using var world = LobbyTests.SignIntoLobby();
            world.Host.Click("LobbyUIManager.OnSelectGameMode", "1");
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyUIManager.OnPlay", null);
            // In mode 1 Play only opens the difficulty panel; no game is requested until a
            // difficulty is picked.
            Assert.True(LobbyUIManager.Instance._difficultyPanel.gameObject.activeSelf);

            world.Host.Click("LobbyScene.SelectHard", null);
            Assert.True(world.Host.WaitFor(() => world.Host.Backend.Games.Count == 1, 2f));

            var game = world.Host.Backend.Games[0];
            Assert.Equal("PVE", game.Type);
            Assert.Equal(2, game.Difficulty);
            var players = Players(game);
            // The human on team 0 is matched by Steam id and exactly one bot sits on team 1.
            Assert.Equal(CPlayerHelper.Instance.Player.SteamId.ToString(), players.Single(x => x.Team == 0).SteamId);
            var bot = players.Single(x => x.Team == 1);
            Assert.StartsWith("Bot_", bot.NickName);
            Assert.Equal(PlayerType.Commander, bot.Role);
        }

        [Fact]
        public void CreatedGameStartsItsServerAndMovesThePlayerThere()
        {
            using var world = LobbyTests.SignIntoLobby();
            world.Host.Click("LobbyUIManager.OnSelectGameMode", "1");
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyUIManager.OnPlay", null);
            world.Host.Click("LobbyScene.SelectEasy", null);

            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "GameScene", 30f));

            var game = world.Host.Backend.Games.Single();
            // The game is OPENED, the client's server address and port equal the backend's, and no
            // lobby or game room is left.
            Assert.Equal("OPENED", game.Status);
            Assert.Equal(game.Address, CPlayerHelper.Instance.Game.SERVER_ADDRESS);
            Assert.Equal(game.Port, CPlayerHelper.Instance.Game.SERVER_PORT);
            Assert.Null(LobbyRoomHelper.Get(CPlayerHelper.Instance.Player.TeamId));
            Assert.Empty(GameRoomHelper.Instance.Rooms);
        }
    }
}
