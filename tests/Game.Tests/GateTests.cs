/*
 * Checks the decision gates offered during a PVP match. JoinMatch boots the server and runs a
 * callback in which a test can override server values, then joins the local player as team 0's
 * Commander. JoinWithGateAtTwoSeconds uses that callback to set one gate level at 2 and waits for
 * the gates panel to open. Gates are chosen through the panel's input, through
 * DesicionGatesHelper.ChooseDesicionGate, or through the player object. Their effects are then
 * read back from the player, the castle, GameScenario income and castle objects. WaitLong steps
 * long spans at 0.25 s per frame, so a 60 s wait passes in 240 frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend;
using Newtonsoft.Json;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class GateTests
    {
        /// <summary>
        /// Signs in, boots a PVP match's server (the player the Commander of team 0, "200" the absent Commander
        /// of team 1), lets the test set the server's inspector values, and joins the match from the lobby.
        /// </summary>
        internal static BackendGame JoinMatch(World world, Action server = null)
        {
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            world.Host.Backend.Players[me] = new BackendPlayer { SteamId = me, PlayedTutorial = 1 };
            world.Host.Boot();
            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "LobbyScene", 10f));
            var game = new BackendGame
            {
                GameId = 41, Guid = Guid.NewGuid().ToString(), Type = "PVP", Port = World.FreePort(),
                Players = JsonConvert.SerializeObject(new[] { (me, 0), ("200", 1) }.Select(x => new
                {
                    SteamId = x.Item1, NickName = "P" + x.Item1, Team = x.Item2, Role = PlayerType.Commander, Runes = new[] { 1 }
                }))
            };
            world.JoinMatch(game, PlayerType.Commander, server);
            return game;
        }

        /// <summary>A long span of game time, passed in quarter-second frames.</summary>
        internal static void WaitLong(World world, float seconds)
        {
            // The previous frame time is restored in finally, so a failing wait does not leave
            // later waits in the same process stepping at 0.25 s.
            var frame = Engine.FrameTime;
            Engine.FrameTime = 0.25f;
            try
            {
                world.Host.Wait(seconds);
            }
            finally
            {
                Engine.FrameTime = frame;
            }
        }

        private static string Shown(string name)
        {
            // GameObject.Find returns only active objects, so the named label must be active when
            // this is called.
            return GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
        }

        private static BackendGame JoinWithGateAtTwoSeconds(World world)
        {
            // The server callback sets the gate levels to the single entry 2, and the panel is
            // then awaited for up to 20 seconds after joining.
            var game = JoinMatch(world, () => Singleton<DesicionGatesHelper>.Instance.GateLevels = new List<int> { 2 });
            Assert.True(world.Host.WaitFor(() => Singleton<UIManager>.Instance.DesicionGatesPanel.activeSelf, 20f));
            return game;
        }

        [Fact]
        public void GateIsOfferedChosenOnThePanelAndExpires()
        {
            using var world = new World();
            // Entry 4 of the backend gate table becomes an oven capacity gate of LEVEL_2 with
            // value 2; it is offered once the level is moved to 2 below.
            world.Host.Backend.DesicionGates[4] = new
            {
                ID = 5, LEVEL = "LEVEL_2", OBJECT = "Oven", OBJECT_VARIABLE = "Capacity", CATEGORY = "CastleObject", VALUE = 2f, TIME = 1f
            };
            JoinWithGateAtTwoSeconds(world);
            // The first two offers are labelled castle health 1.2 and player move speed 1.1 for
            // one minute.
            Assert.Equal("Castle Health: 1.2", Shown("DesicionGate0"));
            Assert.Equal("Players MoveSpeed: 1.1, 1 min", Shown("DesicionGate1"));
            var player = CPlayerHelper.Instance.Player.PlayerServerObject;
            var speed = player.MoveSpeed;

            // The press happens at time 0, before any wait, so the local team 0 takes the second
            // offer, gate id 2.
            world.Host.Press("SecondChoice", 0f);
            // Team 1 takes the income gate (x1.5): only its own income follows it.
            Singleton<DesicionGatesHelper>.Instance.ChooseDesicionGate(1, 1);

            // Move speed is multiplied by 1.1: a speed of 5 would become 5.5.
            Assert.Equal(speed * 1.1f, player.MoveSpeed, 3);
            Assert.Equal(2, Singleton<DesicionGatesHelper>.Instance.SelectedGates.Single(x => x.Team == 0).Id);
            // Team 0's income stays at 50, while team 1's goes to 50 * 1.5 = 75.
            Assert.Equal(50, GameScenario.GetIncome(0));
            Assert.Equal(75, GameScenario.GetIncome(1));
            // The next level's oven capacity gate, taken at once, expires with the others.
            var oven = COHelper.Get(0, XItemTypes.Oven);
            var (capacity, time) = (oven.Capacity, oven.InteractionTime);
            // The level is set directly to 2 so the next choice draws the level-2 gates, and the
            // seeded oven gate adds 2 to capacity.
            Singleton<DesicionGatesHelper>.Instance._currentLevel = 2;
            Singleton<DesicionGatesHelper>.Instance.ChooseDesicionGate(0, 0);
            Assert.Equal(capacity + 2, oven.Capacity);
            // After 2.5 s the panel has closed.
            world.Host.Wait(2.5f);
            Assert.False(Singleton<UIManager>.Instance.DesicionGatesPanel.activeSelf);
            // A minute later every gate has expired: speed, team 1 income, oven capacity and
            // interaction time are back to their earlier values, and no gate stays selected.
            WaitLong(world, 60f);
            Assert.Equal(speed, player.MoveSpeed, 3);
            Assert.Empty(Singleton<DesicionGatesHelper>.Instance.SelectedGates);
            Assert.Equal(50, GameScenario.GetIncome(1));
            Assert.Equal(capacity, oven.Capacity);
            Assert.Equal(time, oven.InteractionTime);
        }

        [Fact]
        public void AStageIsChosenOnceAndAnUnchosenOneAtRandomAfterTwentySeconds()
        {
            using var world = new World();
            JoinWithGateAtTwoSeconds(world);
            var player = CPlayerHelper.Instance.Player.PlayerServerObject;
            var gates = Singleton<DesicionGatesHelper>.Instance;

            // Only the first choice counts, so the second call leaves team 0 with gate 1 and its
            // castle's max health goes from 1000 to 1000 * 1.2 = 1200.
            player.ChooseDesicionGate(0);
            player.ChooseDesicionGate(1);

            Assert.Equal(1, gates.SelectedGates.Single(x => x.Team == 0).Id);
            Assert.Equal(1200f, TeamHelper.GetCastle(0).MaxHealth, 3);
            Assert.DoesNotContain(gates.SelectedGates, x => x.Team == 1);
            // Team 1 never chooses; after 20.5 s it has one gate, id 3 or 4, while team 0 still
            // has exactly one.
            WaitLong(world, 20.5f);
            Assert.Contains(gates.SelectedGates.Single(x => x.Team == 1).Id, new[] { 3, 4 });
            Assert.Single(gates.SelectedGates, x => x.Team == 0);
        }
    }
}
