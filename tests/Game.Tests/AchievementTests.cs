/*
 * Checks achievements by driving a joined match and reading either console text or the achievement
 * events raised locally. Printed swaps Console.Out for a StringWriter around an action so the
 * lines written during it can be searched. Tests that count unlocks subscribe a list to
 * LocalActionTypes.Achievement after joining and before acting. Each test builds its own World and
 * disposes it with using, and stored progress is seeded into the host backend before the match is
 * joined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests
    {
        /// <summary>What the start prints while the action runs.</summary>
        private static string Printed(Action action)
        {
            // The current writer is kept so the finally block can restore it even when the action
            // throws; otherwise later tests would write into this test's StringWriter.
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }

            // Anything written to the console after the writer is restored is not in this string.
            return output.ToString();
        }

        [Fact]
        public void WonMatchUnlocksTheWinAchievementOnSteam()
        {
            using var world = new World();
            GateTests.JoinMatch(world);

            var printed = Printed(() => world.Host.Click("GameServerManager.TestGameEnd", null));

            Assert.Contains("Steam overlay: achievement unlocked Commander_1_game_win", printed);
        }

        [Fact]
        public void HigherThresholdsUnlockTheirOwnAchievementsOnce()
        {
            using var world = new World();
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            // Seeds stored progress for this player before joining: the 500-kill and 25-win claims
            // are already set, and 99 wins becomes the 100 asserted below after one game end.
            world.Host.Backend.Achievements[me] = new JObject
            {
                ["STEAM_ID"] = me, ["MINION_KILL_COUNT"] = 999, ["MINION_500_KILL_CLAIMED"] = true,
                ["WIN_COMPETITIVE_COUNT"] = 99, ["WIN_COMPETITIVE_25_CLAIMED"] = true
            };
            GateTests.JoinMatch(world);
            var unlocked = new List<Achievements>();
            EventManager.SubscribeLocal<Achievements>(LocalActionTypes.Achievement, unlocked.Add);

            // Called twice on purpose: Assert.Single below fails if the 1000-kill achievement is
            // raised once per call.
            Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.Kill_500_minions, 0);
            Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.Kill_500_minions, 0);
            world.Host.Click("GameServerManager.TestGameEnd", null);

            // Assert.Single with a value requires exactly one matching element, so a repeated
            // Kill_1000_minions event fails; the lower claimed thresholds must not be raised
            // again.
            Assert.Single(unlocked, Achievements.Kill_1000_minions);
            Assert.Contains(Achievements.Win_100_competitive_game, unlocked);
            Assert.DoesNotContain(Achievements.Kill_500_minions, unlocked);
            Assert.DoesNotContain(Achievements.Win_25_competitive_game, unlocked);
            // The backend record must hold the new count and the 100-win claim, not only the
            // raised events.
            var stored = world.Host.Backend.Achievements[me];
            Assert.Equal(100, (int)stored["WIN_COMPETITIVE_COUNT"]);
            Assert.True((bool)stored["WIN_COMPETITIVE_100_CLAIMED"]);
        }

        [Fact]
        public void ThreeCavalriesInARowUnlockTheirAchievement()
        {
            using var world = new World();
            GateTests.JoinMatch(world);
            var unlocked = new List<Achievements>();
            EventManager.SubscribeLocal<Achievements>(LocalActionTypes.Achievement, unlocked.Add);
            // Castle 0's wear waypoint is where each ordered unit stands to be equipped, so
            // wear.Unit is read right after each order.
            var wear = TeamHelper.GetCastle(0).Waypoints.First(x => x.Type == WaypointType.Wear);

            // Each cavalry ordered is equipped at the wear slot and leaves, and the next one moves up.
            for (var i = 0; i < 3; i++)
            {
                Singleton<UnitManager>.Instance.AssignType(UnitTypes.Cavalry, 0, TeamHelper.GetCastle(0).Waypoints);
                var unit = wear.Unit.GetComponent<Unit>();
                foreach (var type in GameScenario.Instance.Game.Cavalary.RequiredEquipments)
                {
                    unit.Helper.Wear(type, 0, null);
                }

                // The wait is inside the loop so wear.Unit on the next pass is the newly ordered
                // cavalry.
                world.Host.Wait(0.5f);
            }

            Assert.Contains(Achievements.Create_3_cavalaries_in_a_row, unlocked);
        }

        [Fact]
        public void GameTestScriptButtonsReachSteam()
        {
            using var world = LobbyTests.SignIntoLobby();
            var buttons = new[]
            {
                "OnFunctionsButton", "OnWinButton", "OnMultiWinButton", "OnLoseButton", "OnResetButton", "OnWinButton",
                "OnOverlayButton", "OnOverlayWithLobbyButton"
            };

            // The buttons are clicked in array order inside the capture, and the 0.2 s wait is
            // inside it too, so output that follows the clicks is captured.
            var printed = Printed(() =>
            {
                foreach (var button in buttons)
                {
                    world.Host.Click("GameTestScript." + button, null);
                }

                world.Host.Wait(0.2f);
            });

            Assert.Contains("SteamTestLabel: mySteamName: Player", printed);
            Assert.Contains("ipCountry: US", printed);
            Assert.Contains("Steam overlay: achievement unlocked ACH_WIN_100_GAMES", printed);
            Assert.Contains("Steam overlay: achievement unlocked ACH_LOSE", printed);
            // Reset: the win is unlocked again.
            var win = "Steam overlay: achievement unlocked ACH_WIN_ONE_GAME";
            // IndexOf and LastIndexOf differ only when the line occurs at least twice, showing the
            // second OnWinButton unlocked it again after OnResetButton; with no occurrence both
            // are -1 and the check fails.
            Assert.NotEqual(printed.IndexOf(win), printed.LastIndexOf(win));
            Assert.Contains("Steam overlay: invite dialog connString", printed);
            Assert.Contains("Steam overlay: invite dialog lobby ", printed);
        }
    }
}
