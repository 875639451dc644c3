using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rune window from the lobby (class and special rune), the preset per class, and the runes'
    /// effect on the match's stats on the game server.
    /// </summary>
    public class RuneTests
    {
        [Fact]
        public void ChosenRunesAreSavedSentWithThePlayersAndMultiplyTheMatchStats()
        {
            using var world = LobbyTests.SignIntoLobby(backend => backend.GamePort = World.FreePort());
            world.Host.Click("CRune.OnSelect", null);
            world.Host.Click("Pointer.Rune", "1");
            world.Host.Click("Pointer.Rune", "6");
            world.Host.Click("RuneWindow.ClosePanel", null);

            var preset = JsonConvert.DeserializeObject<PlayerRuneData>(PlayerPrefs.GetString("rune_commander"));
            Assert.Equal((1, 6), (preset.Rune1, preset.Rune2));
            Assert.Equal(6, LobbyUIManager.Instance._mainMenu.Rune2.Data.ID);
            Assert.Equal(new[] { 1, 6 }, CPlayerHelper.Instance.Player.PlayerLobbyObject.Runes.Select(x => x.ID));

            world.Host.Click("LobbyUIManager.OnSelectGameMode", "1");
            world.Host.Click("LobbyUIManager.OnReady", null);
            world.Host.Click("LobbyUIManager.OnPlay", null);
            world.Host.Click("LobbyScene.SelectEasy", null);
            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "GameScene" && RuneHelper.Instance.ChoosenRunes.Count > 0, 10f));

            var players = JsonConvert.DeserializeObject<PlayerTeamData[]>(world.Host.Backend.Games.Single().Players);
            Assert.Equal(new[] { 1, 6 }, players.Single(x => x.Team == 0).Runes);
            // The Commander's health rune (x1.2) and the special income rune (x1.5) on team 0 only.
            Assert.Equal(240f, GameScenario.GetPlayerDecleration(PlayerType.Commander, 0).Health, 3);
            Assert.Equal(75, GameScenario.GetIncome(0));
            Assert.Equal(50, GameScenario.GetIncome(1));
        }

        [Fact]
        public void PresetSkipsAStaleRuneAndTheWindowKeepsToOneClassRuneAndOneSpecial()
        {
            using var world = LobbyTests.SignIntoLobby(_ => PlayerPrefs.SetString("rune_commander", "{\"Type\":4,\"Rune1\":99,\"Rune2\":5}"));
            var mainMenu = LobbyUIManager.Instance._mainMenu;
            Assert.Null(mainMenu.Rune1.Data);
            Assert.Equal(5, mainMenu.Rune2.Data.ID);

            world.Host.Click("CRune.OnSelect", null);
            Assert.Equal(new[] { 5 }, CRuneHelper.Instance.SelectedRunes.Select(x => x.ID));

            // Another class's rune is shown disabled, and ignored even when reached.
            world.Host.Click("Pointer.Rune", "2");
            Object.FindObjectsOfType<CRune>().Single(x => x.Data?.ID == 2 && !x.IsBottom).OnSelect();
            // The special panel holds its one rune: the other special rune is refused.
            var other = Object.FindObjectsOfType<CRune>().Single(x => x.Data?.ID == 6 && !x.IsBottom);
            other.OnSelect();
            world.Host.Click("Pointer.Rune", "1");
            Assert.Equal(new[] { 5, 1 }, CRuneHelper.Instance.SelectedRunes.Select(x => x.ID));

            // Both slots are full: the other special rune is disabled and refused.
            Assert.False(other.Button.interactable);
            other.OnSelect();
            Assert.Equal(2, CRuneHelper.Instance.SelectedRunes.Count);

            // Clearing frees the special runes too.
            world.Host.Click("RuneWindow.CleanSelection", null);
            Assert.Empty(CRuneHelper.Instance.SelectedRunes);
            Assert.DoesNotContain(Object.FindObjectsOfType<CRune>(), x => x.Selected);
            Assert.True(other.Button.interactable);
            world.Host.Click("RuneWindow.ClosePanel", null);
            Assert.Equal("{\"Type\":4,\"Rune1\":-1,\"Rune2\":-1}", PlayerPrefs.GetString("rune_commander"));
            Assert.Null(mainMenu.Rune1.Data);
            Assert.Empty(CPlayerHelper.Instance.Player.PlayerLobbyObject.Runes);
        }
    }
}
