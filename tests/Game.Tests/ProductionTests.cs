/*
 * Plays one role in a running match through Match, carrying goods between stations with PickOrPut,
 * facing objects, holding keys with Press and advancing time with Wait. Each test follows one
 * chain: ore through oven, mold, anvil and rack; ore left to burn; the oven's repeated alert; rope
 * to horse; the wall repair; the dispose lever. Results are read from the stations' stored goods,
 * the held good and the castle's health.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The castle's stations worked by the roles the scenario lets use them, from the keys.
    /// </summary>
    public class ProductionTests
    {
        /// <summary>
        /// Null for an empty station; SingleOrDefault throws if it holds more than one good, so
        /// each use also asserts at most one.
        /// </summary>
        private static XItem Stored(Match match, XItemTypes at) => match.Object(at).StoredObjects.Values.SingleOrDefault();

        [Fact]
        public void SwordIsMadeFromOreAndRacked()
        {
            using var match = new Match(PlayerType.Blacksmith);

            match.PickOrPut(XItemTypes.OreSource);
            Assert.Equal(XItemTypes.Ore, match.Me.HeldGood.Type);
            Assert.Equal(0, match.Me.HeldGood.Level);
            // After 5.5 s the ore is still Unready; taken out now, the mold turns it into a Sword
            // within 4.5 s.
            match.PickOrPut(XItemTypes.Oven, 5.5f);
            Assert.Equal(ProductionGoodState.Unready, Stored(match, XItemTypes.Oven).CurrentState);
            match.PickOrPut(XItemTypes.Oven);
            match.PickOrPut(XItemTypes.SwordMold, 4.5f);
            Assert.Equal(XItemTypes.Sword, Stored(match, XItemTypes.SwordMold).Type);
            match.PickOrPut(XItemTypes.SwordMold);
            match.PickOrPut(XItemTypes.Anvil);

            // Forging takes the anvil's InteractionTime (3 s) of Interact held.
            match.Face(match.Object(XItemTypes.Anvil));
            match.Press("Interact", 1f);
            Assert.Equal(ProductionGoodState.Unready, Stored(match, XItemTypes.Anvil).CurrentState);
            // The 3.5 s press alone exceeds the 3 s time; the earlier 1 s press left the good
            // Unready.
            match.Press("Interact", 3.5f);
            Assert.Equal(ProductionGoodState.Ready, Stored(match, XItemTypes.Anvil).CurrentState);
            Assert.False(match.Hands.Busy);

            match.PickOrPut(XItemTypes.Anvil);
            match.PickOrPut(XItemTypes.SwordRack);
            var sword = Stored(match, XItemTypes.SwordRack);
            Assert.Equal(XItemTypes.Sword, sword.Type);
            Assert.Equal(ProductionGoodState.Ready, sword.CurrentState);
            Assert.Null(match.Me.HeldGood);
            // The sword is both a stored good and the rack's one local object.
            Assert.Single(match.Object(XItemTypes.SwordRack).LocalObjects.Objects);
        }

        [Fact]
        public void OreLeftInTheOvenBurnsAndGoesToTheTrash()
        {
            using var match = new Match(PlayerType.Armorer);
            match.PickOrPut(XItemTypes.OreSource);
            // 5 + 15 + 0.5 = 20.5 s in the oven, enough for the ore to turn Broken and the oven to
            // stop working.
            match.PickOrPut(XItemTypes.Oven, 5f + 15f + 0.5f);

            Assert.Equal(ProductionGoodState.Broken, Stored(match, XItemTypes.Oven).CurrentState);
            Assert.False(match.Object(XItemTypes.Oven).IsWorking);

            // A broken good fits no mold, only the trash.
            match.PickOrPut(XItemTypes.Oven);
            match.PickOrPut(XItemTypes.ArmorMold);
            Assert.NotNull(match.Me.HeldGood);
            match.PickOrPut(XItemTypes.Trash);
            Assert.Null(match.Me.HeldGood);
            Assert.Single(match.Object(XItemTypes.Trash).StoredObjects);
        }

        [Fact]
        public void OvenShakesAgainAtTheNextBurningAlert()
        {
            using var match = new Match(PlayerType.Armorer);
            var oven = match.Object(XItemTypes.Oven).ItemObj.transform;
            // The oven's resting scale, compared below to detect the shake.
            var rest = oven.localScale;
            // The first ore is taken out while the oven shakes its burning alert.
            match.PickOrPut(XItemTypes.OreSource);
            match.PickOrPut(XItemTypes.Oven, 5.5f);
            match.PickOrPut(XItemTypes.Oven);
            match.PickOrPut(XItemTypes.ArmorMold);
            match.PickOrPut(XItemTypes.OreSource);
            // A second ore, left 5.1 s, must bring the alert back although the first one was cut
            // short.
            match.PickOrPut(XItemTypes.Oven, 5.1f);

            var shaken = false;
            // Polls every 0.05 s for at most 10 steps (0.5 s), stopping at the first scale that
            // differs from rest.
            for (var i = 0; i < 10 && !shaken; i++)
            {
                match.Wait(0.05f);
                shaken = oven.localScale != rest;
            }
            Assert.True(shaken);
        }

        [Fact]
        public void RopeInTheStablesBecomesAHorse()
        {
            using var match = new Match(PlayerType.Engineer);
            match.PickOrPut(XItemTypes.RopeSource);
            Assert.Equal(XItemTypes.Rope, match.Me.HeldGood.Type);
            match.PickOrPut(XItemTypes.Stable, 6.5f);
            Assert.Equal(XItemTypes.Horse, Stored(match, XItemTypes.Stable).Type);

            match.PickOrPut(XItemTypes.Stable);
            Assert.Equal(XItemTypes.Horse, match.Me.HeldGood.Type);
            Assert.Equal(ProductionGoodState.Ready, match.Me.HeldGood.CurrentState);
        }

        [Fact]
        public void WallRepairNeedsTheHammerAndADamagedCastle()
        {
            using var match = new Match(PlayerType.Engineer);
            var wall = match.Castle.GetComponentsInChildren<CastleWall>().First().transform.position;

            match.PickOrPut(XItemTypes.RepairHammerContainer);
            Assert.Equal(XItemTypes.RepairHammer, match.Me.HeldGood.Type);
            match.Face(wall, 1f);
            Assert.True(OH.IsWall());
            // At full health the press repairs nothing.
            match.Press("Interact", 1f);
            Assert.Equal(match.Castle.MaxHealth, match.Castle.Health);

            // 100 damage leaves room to repair: a 3.2 s press adds 30 health, and 2 s more without
            // a press adds nothing.
            match.Castle.TakeDamage(100, false);
            var damaged = match.Castle.Health;
            match.Press("Interact", 3.2f);
            Assert.Equal(damaged + 30, match.Castle.Health);
            match.Wait(2f);
            Assert.Equal(damaged + 30, match.Castle.Health);

            // Leaving with the hammer in hand puts it back in its own container.
            var hammer = match.Me.HeldGood.AssetId;
            // Disconnecting the client is the leave; half a second later the hammer is back in its
            // container.
            Mirror.NetworkClient.Disconnect();
            match.Wait(0.5f);
            Assert.True(match.Object(XItemTypes.RepairHammerContainer).StoredObjects.ContainsKey(hammer));
        }

        [Fact]
        public void DisposeLeverDropsTheMinionOnTheWearSlot()
        {
            using var match = new Match(PlayerType.Commander);
            var wear = match.Castle.Waypoints.Single(x => x.Type == WaypointType.Wear);
            var dropped = wear.Unit;
            Assert.NotNull(dropped);

            match.Face(match.Object(XItemTypes.DisposeLever));
            match.Press("Interact", 1.5f);

            // 2.5 s after the 1.5 s pull the slot holds a minion again, and NotSame shows it is a
            // different one.
            match.Wait(2.5f);
            Assert.NotNull(wear.Unit);
            Assert.NotSame(dropped, wear.Unit);
        }
    }
}
