/*
 * Checks the lobby and party flow after sign-in for a player who has played the tutorial.
 * SignIntoLobby seeds the backend, boots the host, clears the static room registry and waits until
 * the local lobby object exists. Each test then works the UI with Click and Press and plays other
 * parties' players through Remotes (Join, Accept, As, Leave). It checks LobbyRoomHelper rooms,
 * LobbyPlayer fields, UI elements and backend records. What the server sends those remote players
 * is read from Received and LastReceived. Several steps wait a fraction of a second or poll with
 * WaitFor before checking, so that the following assertions run on later frames.
 */
using System;
using System.IO;
using System.Linq;
using Backend;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The lobby server and the player's party, from the start (a returning player: the tutorial is played).
    /// </summary>
    public class LobbyTests
    {
        /// <summary>Boots, signs in and waits until the player's lobby object is the local player.</summary>
        public static World SignIntoLobby(Action<BackendServer> seed = null)
        {
            // The World callback marks the seeded player with PlayedTutorial = 1. The optional
            // seed runs after that and before Boot, so its changes to the backend are in place
            // when the client signs in.
            var world = new World(s => s.PlayedTutorial = 1);
            seed?.Invoke(world.Host.Backend);
            world.Host.Boot();
            // The lobby server keeps its parties in a static registry: a fresh server starts without any.
            LobbyRoomHelper.Rooms.Clear();
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject != null, 15f));
            // A further 0.2 s passes after the lobby object appears, before any test reads the
            // party.
            world.Host.Wait(0.2f);
            return world;
        }

        [Fact]
        public void SignedInPlayerIsSeatedAsLeaderWithModelAndRunes()
        {
            using var world = SignIntoLobby();
            var player = CPlayerHelper.Instance.Player;
            var lobbyPlayer = player.PlayerLobbyObject;

            Assert.True(lobbyPlayer.isLocalPlayer);
            // The lobby keys players by session id. The local player holds seat 0 of the room
            // registered under its team id, as Commander and leader.
            Assert.Same(lobbyPlayer, LobbyHelper.Instance.Lobby.Players[player.SessionId]);
            var room = LobbyRoomHelper.Get(player.TeamId);
            Assert.Equal(lobbyPlayer.PlayerId, room.Seats[0].PlayerId);
            Assert.Equal(PlayerType.Commander, lobbyPlayer.Type);
            Assert.True(lobbyPlayer.IsLeader);
            // Panel 0 shows the player's nickname and the leader icon, the lobby model is the
            // Commander prefab clone, and the first invite button is hidden.
            var panel = UnityEngine.Object.FindObjectsOfType<PlayerNickNamePanel>().Single(x => x.Index == 0);
            Assert.Equal(player.NickName, panel.NickNameText.text);
            Assert.True(panel.LeaderImage.enabled);
            Assert.Equal("LobbyCommander(Clone)", lobbyPlayer.transform.GetChild(0).name);
            Assert.False(LobbyScene.Instance.InviteButtons[0].gameObject.activeSelf);
            // The client holds as many runes as the backend has.
            Assert.Equal(world.Host.Backend.Runes.Count, CRuneHelper.Instance.Runes.Count);
        }

        [Fact]
        public void RoleThemeReadyAndModeFollowTheirRules()
        {
            // A saved rune set for the Engineer is put in PlayerPrefs before boot; choosing the
            // Engineer loads it, so the first rune slot shows id 2.
            using var world = SignIntoLobby(_ => PlayerPrefs.SetString("rune_engineer", "{\"Type\":1,\"Rune1\":2,\"Rune2\":-1}"));
            var lobbyPlayer = CPlayerHelper.Instance.Player.PlayerLobbyObject;
            world.Host.Remotes.Join("Eve", true); // another party's Commander does not count

            // Alone in the party and not the Commander: the party may not get ready.
            world.Host.Click("LobbyUIManager.OnChangeCharacter", "true");
            Assert.Equal(PlayerType.Engineer, lobbyPlayer.Type);
            Assert.Equal(2, LobbyUIManager.Instance._mainMenu.Rune1.Data.ID);
            Assert.False(LobbyScene.Instance.ReadyButton.interactable);
            Assert.Equal("You have to choose another character !",
                LobbyUIManager.Instance._mainMenu._bottomPanel.NotificationPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            // Switched back, the player is the party's only Commander and Ready becomes clickable
            // again.
            world.Host.Click("LobbyUIManager.OnChangeCharacter", "false");
            Assert.Equal(PlayerType.Commander, lobbyPlayer.Type);
            Assert.True(LobbyScene.Instance.ReadyButton.interactable);

            // The chosen theme becomes the player's; the first shown is the player's (Viking).
            world.Host.Click("LobbyUIManager.OnChangeTheme", "true");
            Assert.Equal("Egypt", CPlayerHelper.Instance.Player.CurrentTheme);

            // Ready toggles: the first click sets IsReady and shows seat 0's ready image, and the
            // second click clears it.
            world.Host.Click("LobbyUIManager.OnReady", null);
            Assert.True(lobbyPlayer.IsReady);
            Assert.True(LobbyScene.Instance.ReadyImages[0].gameObject.activeSelf);
            world.Host.Click("LobbyUIManager.OnReady", null);
            Assert.False(lobbyPlayer.IsReady);

            // Mode index 1 sets the player's game type to PVE.
            world.Host.Click("LobbyUIManager.OnSelectGameMode", "1");
            Assert.Equal(GameTypes.PVE, CPlayerHelper.Instance.Game.GameType);
        }

        [Fact]
        public void GamepadMovesTheSelectionAndPressesTheSelectedButton()
        {
            using var world = SignIntoLobby();
            var errors = 0;
            // Counts exceptions logged while the gamepad presses run; the handler is removed
            // before the assertions.
            Application.LogCallback count = (_, _, type) => errors += type == LogType.Exception ? 1 : 0;
            Application.logMessageReceived += count;

            world.Host.Press("ButtonSouth", 0f); // Ready is selected first
            Assert.True(LobbyScene.Instance.IsReady);
            // DpadRight moves the selection from Ready to the Play button, and the next South
            // press starts matchmaking.
            world.Host.Press("DpadRight", 0f);
            Assert.Same(LobbyScene.Instance.PlayButton.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            world.Host.Press("ButtonSouth", 0f);
            Application.logMessageReceived -= count;
            Assert.True(LobbyScene.Instance.IsMatchmaking);
            Assert.Equal(0, errors); // InputDeviceManager follows the selection without a fault
        }

        [Fact]
        public void InviteCarriesTheTeamAndAcceptingReconnectsIntoTheFriendsParty()
        {
            using var world = SignIntoLobby();
            var teamId = CPlayerHelper.Instance.Player.TeamId;
            // Console output is captured around the invite click and restored in finally even if
            // the click throws; the invite line ends with -invite: followed by the team id.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                world.Host.Click("Pointer.Click", "Invite1");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Steam overlay: invite dialog -invite:" + teamId, output.ToString());

            var first = CPlayerHelper.Instance.Player.PlayerLobbyObject;
            // A join request with connect string -invite:friends-team makes the client reconnect,
            // which is seen as a new, non-null lobby object replacing the first.
            SteamStandIn.Raise(new GameRichPresenceJoinRequested_t { m_rgchConnect = "-invite:friends-team" });
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject != first &&
                                                 CPlayerHelper.Instance.Player.PlayerLobbyObject != null, 5f));
            world.Host.Wait(0.2f);

            // The old room, left empty, is no longer registered, and the player now sits alone in
            // the room friends-team.
            Assert.Null(LobbyRoomHelper.Get(teamId));
            Assert.Equal("friends-team", CPlayerHelper.Instance.Player.PlayerLobbyObject.TeamId);
            Assert.Single(LobbyRoomHelper.Get("friends-team").PlayerList);
        }

        [Fact]
        public void JoiningATeamThatIsPlayingGivesANewTeam()
        {
            using var world = SignIntoLobby();
            var steamId = CPlayerHelper.Instance.Player.SteamId.ToString();
            var eve = world.Host.Remotes.Join("Eve", true);
            // Eve's room is marked PLAYING, so accepting her invite must not seat the player
            // there.
            var busy = LobbyRoomHelper.Get(eve.Player.GetComponent<LobbyPlayer>().TeamId);
            busy.Status = RoomStatus.PLAYING;

            // Accepting puts the player in a new team whose id is also stored in its backend
            // record. Eve's room keeps its single member and the player remains Commander.
            world.Host.Remotes.Accept("Eve");
            world.Host.Wait(3f);

            var lobbyPlayer = CPlayerHelper.Instance.Player.PlayerLobbyObject;
            Assert.NotEqual(busy.TeamId, lobbyPlayer.TeamId);
            Assert.Equal(lobbyPlayer.TeamId, world.Host.Backend.Players[steamId].TeamId);
            Assert.Single(busy.PlayerList);
            Assert.Equal(PlayerType.Commander, lobbyPlayer.Type);

            // Its match opened: the party's record is gone while Eve is still in the lobby.
            LobbyRoomHelper.Remove(busy.TeamId);
            // Accepting again while Eve's room is missing from the registry still gives a new
            // lobby object, in a team other than hers, as Commander.
            world.Host.Remotes.Accept("Eve");
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject is { } p && p != lobbyPlayer, 5f));
            Assert.NotEqual(busy.TeamId, CPlayerHelper.Instance.Player.PlayerLobbyObject.TeamId);
            Assert.Equal(PlayerType.Commander, CPlayerHelper.Instance.Player.PlayerLobbyObject.Type);
        }

        [Fact]
        public void TeammateSeesTheLeadersModeAndTheLeaderKicksIt()
        {
            using var world = SignIntoLobby();
            // Bob joins this party and shows on panel 1 with the Engineer role.
            var bob = world.Host.Remotes.Join("Bob", false);

            var nickName = UnityEngine.Object.FindObjectsOfType<PlayerNickNamePanel>().Single(x => x.Index == 1).NickNameText;
            Assert.Equal("Bob", nickName.text);
            Assert.Equal(PlayerType.Engineer, bob.Player.GetComponent<LobbyPlayer>().Type);
            // The leader's mode change reaches Bob as the message ActivateGameMode PVE.
            world.Host.Click("LobbyUIManager.OnSelectGameMode", "1");
            Assert.Contains("ActivateGameMode PVE", bob.Received);

            // Two Commanders: the party may not get ready.
            world.Host.Remotes.As("Bob", "ChangeType", new[] { "Commander" });
            Assert.False(LobbyScene.Instance.ReadyButton.interactable);

            // Only the leader kicks, and only a player who is there.
            world.Host.Remotes.As("Bob", "RequestKick", new[] { CPlayerHelper.Instance.Player.PlayerLobbyObject.PlayerId });
            // Bob is not the leader, so his kick of the local player has no effect and the client
            // stays in LobbyScene.
            world.Host.Wait(0.2f);
            Assert.Equal("LobbyScene", SceneManager.GetActiveScene().name);
            // A kick naming an unknown id is also ignored; with two members the tutorial button is
            // not interactable.
            CPlayerHelper.Instance.Player.PlayerLobbyObject.RequestKick("nobody");
            var tutorial = LobbyUIManager.Instance._mainMenu._tutorialButton;
            Assert.False(tutorial.interactable);

            // Kick1 sends DisconnectMe to Bob. Once he leaves, panel 1 is blank and one lobby
            // player remains.
            world.Host.Click("Pointer.Click", "Kick1");
            Assert.Equal("DisconnectMe", bob.Received.Last());
            world.Host.Remotes.Leave("Bob");
            Assert.Equal("", nickName.text);
            Assert.Single(LobbyHelper.Instance.Lobby.Players);
            Assert.True(tutorial.interactable); // alone again, the tutorial may be played
            Assert.True(tutorial.GetComponent<UISelectable>().enabled);
        }

        [Fact]
        public void KickedMemberGoesBackToSplash()
        {
            using var world = SignIntoLobby();
            // Joined to Eve's team, the local player is not leader and is shown as Engineer.
            var eve = world.Host.Remotes.Join("Eve", true);
            var eveTeam = eve.Player.GetComponent<LobbyPlayer>().TeamId;
            world.Host.Remotes.Accept("Eve");
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject?.TeamId == eveTeam, 5f));
            Assert.Equal("Engineer", GameObject.Find("CharacterText").GetComponent<TMPro.TextMeshProUGUI>().text);

            // Eve leads the team, so her kick sends the local client back to SplashScene and
            // leaves one lobby player.
            world.Host.Remotes.As("Eve", "RequestKick", new[] { CPlayerHelper.Instance.Player.PlayerLobbyObject.PlayerId });
            world.Host.Wait(0.2f);

            Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);
            Assert.Single(LobbyHelper.Instance.Lobby.Players);

            // Signed in again, it is seated in a party of its own.
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject != null, 15f));
            // The new party is not Eve's, and Eve's room keeps only her.
            Assert.NotEqual(eveTeam, CPlayerHelper.Instance.Player.PlayerLobbyObject.TeamId);
            Assert.Single(LobbyRoomHelper.Get(eveTeam).PlayerList);
        }

        [Fact]
        public void PrivateGameCodeIsCreatedAndJoinedByCode()
        {
            using var world = SignIntoLobby();
            var room = LobbyRoomHelper.Get(CPlayerHelper.Instance.Player.TeamId);

            // Private mode, then a generated code between 100000 and 999998, which the private
            // game panel displays.
            world.Host.Click("LobbyUIManager.OnSelectPrivateGame", null);
            world.Host.Click("LobbyUIManager.OnGenerateGameCode", null);

            Assert.InRange(room.RoomCode, 100000, 999998);
            Assert.Equal(room.RoomCode.ToString(), LobbyUIManager.Instance.PrivateGamePanel.codeText.text);

            // Eve sets code 654321 for her party. Readying and entering that code here changes
            // this room to that code, with status LOOKING_FOR_GAME and game type Private.
            var eve = world.Host.Remotes.Join("Eve", true);
            world.Host.Remotes.As("Eve", "SetRoomCode", new[] { "654321" });
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyScene.SetCode", "654321");

            Assert.Equal(654321, room.RoomCode);
            Assert.Equal(RoomStatus.LOOKING_FOR_GAME, room.Status);
            Assert.Equal(GameTypes.Private, room.GameType);

            // The merged party hears of a player joining this one as a join.
            world.Host.Remotes.Join("Bob", false);
            // Index 1 of the last UpdateLobby message Eve received holds the lobby action type.
            Assert.Equal(LobbyActionType.Join, eve.LastReceived["UpdateLobby"][1]);
        }

        [Fact]
        public void QuitAsksFirstAndTheWinCountShows()
        {
            // The seeded backend record has 12 wins and PlayedTutorial = 1; the lobby shows "12".
            using var world = SignIntoLobby(backend => backend.Players.Add(SteamUser.GetSteamID().m_SteamID.ToString(),
                new BackendPlayer { SteamId = SteamUser.GetSteamID().m_SteamID.ToString(), WinCount = 12, PlayedTutorial = 1 }));

            Assert.Equal("12", LobbyScene.Instance.WinText.text);
            // Quit first opens ExitPanel. No hides it without requesting quit, and a second quit
            // confirmed with Yes sets Engine.QuitRequested.
            world.Host.Click("LobbyUIManager.OnQuitGame", null);
            var exitPanel = GameObject.Find("ExitPanel");
            Assert.NotNull(exitPanel);
            world.Host.Click("LobbyUIManager.OnQuitNo", null);
            Assert.False(exitPanel.activeSelf);
            Assert.False(Engine.QuitRequested);
            world.Host.Click("LobbyUIManager.OnQuitGame", null);
            world.Host.Click("LobbyUIManager.OnQuitYes", null);
            Assert.True(Engine.QuitRequested);
        }
    }
}
