/*
 * Drives the surrender vote through the UI in a joined match: a lone player's vote passes and ends
 * the game, a silent teammate makes it fail and start the cooldown, and a surrender before the
 * start lock ends is refused. Errors reach the tests through the local Error event and are
 * collected into a list.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SurrenderTests
    {
        /// <summary>The match with the 300 s lock before surrender shortened to two seconds.</summary>
        private static Backend.BackendGame JoinMatch(World world)
        {
            // The setter goes in as the callback to GateTests.JoinMatch; the refusal test calls
            // JoinMatch without it and so keeps the full lock.
            return GateTests.JoinMatch(world, () => Singleton<SurrenderHelper>.Instance.CoolDownEnd = 2);
        }

        private static List<string> Errors()
        {
            var errors = new List<string>();
            // Errors is called after the join, so errors raised while joining stay out of the list
            // and the Single checks below see only the surrender's.
            EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, x => errors.Add(x.Message));
            return errors;
        }

        [Fact]
        public void SurrenderVoteOfATeamOfOnePassesAndTheCastleFalls()
        {
            using var world = new World();
            var game = JoinMatch(world);
            // -1 marks that GameEnded never fired, because 0 is itself a valid team.
            var ended = -1;
            EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, team => ended = team);
            var errors = Errors();

            world.Host.Click("UIManager.OnSurrender", null);
            Assert.True(Singleton<UIManager>.Instance.VoteIsActive);
            // The initiator's vote already counts once the vote opens, so a second choice is
            // refused with exactly one error.
            world.Host.Press("FirstChoice", 0f);
            Assert.Equal("already voted", errors.Single());

            // SurrenderVoteTime (20 s) / 4 for a team of one.
            world.Host.Wait(5.5f);
            Assert.Equal(0, ended);
            Assert.True(game.Ended);
        }

        [Fact]
        public void ASilentTeammateFailsTheVoteAndStartsTheCooldown()
        {
            using var world = new World();
            var game = JoinMatch(world);
            var errors = Errors();
            // The mate is a server Player spawned with a remote client's connection, so the team
            // has two members and the vote cannot pass on the initiator alone.
            var mate = Object.Instantiate(Resources.Load<GameObject>("Shared/Server/Player")).GetComponent<Player>();
            var client = RemoteClient.Connect("Mate", "127.0.0.1", (ushort)game.Port);
            NetworkServer.Spawn(mate.gameObject, client.Connection);
            world.Host.Wait(0.1f);

            world.Host.Click("UIManager.OnSurrender", null);
            // 20.5 s outlasts the whole vote time, so the vote ends without the mate's answer and
            // fails.
            GateTests.WaitLong(world, 20.5f);

            var ui = Singleton<UIManager>.Instance;
            Assert.False(ui.VoteIsActive);
            // CanSurrender(0) asks about team 0, the host's team; after the failed vote it must be
            // false.
            Assert.False(Singleton<SurrenderHelper>.Instance.CanSurrender(0));
            Assert.False(ui.SurrenderButton.interactable);
            world.Host.Click("UIManager.OnSurrender", null);
            Assert.Equal("Surrender is on cooldown", errors.Last());
            Assert.False(ui.VoteIsActive);

            // A teammate who joined since has its row in the next vote.
            var late = Object.Instantiate(Resources.Load<GameObject>("Shared/Server/Player")).GetComponent<Player>();
            var lateClient = RemoteClient.Connect("Late", "127.0.0.1", (ushort)game.Port);
            NetworkServer.Spawn(late.gameObject, lateClient.Connection);
            GateTests.WaitLong(world, 60f);
            world.Host.Click("UIManager.OnSurrender", null);
            client.Call(() => mate.SendVote(0));
            lateClient.Call(() => late.SendVote(0));
            // Three SurrenderVote objects, one per team member: the host, the mate and the late
            // joiner.
            Assert.Equal(3, Object.FindObjectsOfType<SurrenderVote>().Length);
        }

        [Fact]
        public void SurrenderBeforeTheStartLockIsRefused()
        {
            using var world = new World();
            GateTests.JoinMatch(world);
            var errors = Errors();

            world.Host.Click("UIManager.OnSurrender", null);

            Assert.Equal("You can not surrender yet", errors.Single());
            Assert.False(Singleton<UIManager>.Instance.VoteIsActive);
            // Votes[0] is team 0's vote; IsStarted being false shows the refusal came before any
            // vote opened.
            Assert.False(Singleton<SurrenderHelper>.Instance.Votes[0].IsStarted);
        }
    }
}
