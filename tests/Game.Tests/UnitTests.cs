/*
 * Runs whole matches through the start's host and checks units and combat by their outcomes. Match
 * gives each test a fresh World, seeds the backend with the signed-in player, boots to the lobby,
 * then joins a two-Commander game on a free port and waits for team 0's castle countdown. The
 * small helpers read or change shared singletons (castles, economy, item racks, the server-side
 * player). The tests press inputs or call game objects directly, advance time with Wait or
 * WaitFor, and assert on health, coin, queue and unit state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Units and combat in a running match: the Commander's orders, the unit queue, equipping at the
    /// Wear slot, the march on the enemy castle, the siege weapon, the ballista, the boost and the
    /// CPU script of a PVE game.
    /// </summary>
    public class UnitTests
    {
        /// <summary>Signs in, boots a match with a CPU Commander on team 1 and joins it as team 0's Commander, after the countdown.</summary>
        private static World Match(string type = "PVP", int difficulty = 0)
        {
            var world = new World();
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            world.Host.Backend.Players[me] = new BackendPlayer { SteamId = me, PlayedTutorial = 1 };
            world.Host.Boot();
            Assert.True(world.Host.WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScene", 10f));
            // Both players have empty Runes arrays, so no rune multiplies either team's stats. The
            // bot's SteamId is the string "0".
            var game = new BackendGame
            {
                GameId = 51, Guid = Guid.NewGuid().ToString(), Type = type, Difficulty = difficulty, Port = World.FreePort(),
                Players = Newtonsoft.Json.JsonConvert.SerializeObject(new[]
                {
                    new { SteamId = me, NickName = "Me", Team = 0, Role = PlayerType.Commander, Runes = new int[0] },
                    new { SteamId = "0", NickName = "Bot_1", Team = 1, Role = PlayerType.Commander, Runes = new int[0] }
                })
            };
            // JoinMatch registers the record, starts its game server, waits for the OPENED status,
            // points the client at the address and port and waits until the match has loaded.
            world.JoinMatch(game, PlayerType.Commander);
            // Waits up to 15 s for team 0's castle countdown to end, so each test starts when the
            // match is live.
            Assert.True(world.Host.WaitFor(() => TeamHelper.GetCastle(0).CoolDownIsEnded, 15f));
            return world;
        }

        /// <summary>
        /// This is the local player's object on the game server. Tests move it, read its health and
        /// held good, and send requests through it.
        /// </summary>
        private static Player Me => CPlayerHelper.Instance.Player.PlayerServerObject;

        /// <summary>
        /// Takes the team's first Wear waypoint and returns null while no unit stands there. First
        /// throws if the castle has no Wear waypoint for that team.
        /// </summary>
        private static Unit WearUnit(int team)
        {
            var wear = TeamHelper.GetCastle(team).Waypoints.First(x => x.Type == WaypointType.Wear && x.Team == team);
            return wear.Unit != null ? wear.Unit.GetComponent<Unit>() : null;
        }

        /// <summary>
        /// Only reads the balance. Economy further down returns the TeamEconomy itself, so a test
        /// can write Coin.
        /// </summary>
        private static float Coin(int team) => Singleton<EconomyHelper>.Instance.Economy[team].Coin;

        /// <summary>
        /// The team's rack of that good holds a finished (Ready) one, as the Anvil leaves it; the
        /// Commander picks it up, walks to the unit at the Wear slot and puts it on with PickUp.
        /// </summary>
        private static void Equip(World world, XItemTypes good, XItemTypes rackType)
        {
            // Racks are always looked up for team 0, so Equip only serves team 0's Commander. The
            // callback marks every created good Ready, so it can be picked up at once.
            var rack = COHelper.Get(0, rackType);
            Singleton<ItemHelper>.Instance.CreateProductionObjects(TeamHelper.GetCastle(0), new List<XItemTypes> { good }, rack,
                items => items.ForEach(x => x.CurrentState = ProductionGoodState.Ready));
            var stored = rack.StoredObjects.Values.First(x => x.Type == good);
            // The pick request is followed by 0.1 s of game time before the held good is checked.
            Me.SendRequest(RequestType.Pick, rack, stored, null);
            world.Host.Wait(0.1f);
            Assert.Equal(good, Me.HeldGood.Type);
            // Unlike WearUnit, this takes the first Wear waypoint without checking its team.
            var wear = TeamHelper.GetCastle(0).Waypoints.First(x => x.Type == WaypointType.Wear).transform.position;
            // Placing the Commander 2.5 to the left of the slot makes the unit there the active
            // object. The assert two lines down checks this before PickUp is pressed.
            Me.transform.position = wear + new Vector3(-2.5f, 0, 0);
            world.Host.Press("Horizontal", 0f);
            Assert.Equal(ActiveObjectTypes.Minion, OH.ActiveType());
            world.Host.Press("PickUp", 0f);
            world.Host.Wait(0.1f);
        }

        [Fact]
        public void CommanderOrdersUnitsAndAFullQueueRefusesTheNext()
        {
            using var world = Match();
            var errors = new List<string>();
            EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, x => errors.Add(x.Message));

            // The asserts show the Wear unit at 100 health, one queue panel, and 400 coin once the
            // infantry's price of 100 is taken.
            world.Host.Press("AssignInfantry", 0f);
            Assert.Equal(UnitTypes.Infantry, WearUnit(0).Type);
            Assert.Equal(100f, WearUnit(0).Health);
            Assert.Single(QueuePanel.Instance.soldierPanels);
            Assert.Equal(400f, Coin(0), 3);

            // Within 0.6 s a second order is not sent.
            world.Host.Press("AssignArcher", 0f);
            // The coin is unchanged, which shows the archer order was never sent.
            Assert.Equal(400f, Coin(0), 3);

            // Each pass waits 0.7 s to clear the 0.6 s gap and refills Coin to 500, so only the
            // queue limit can refuse an order. Four archers fill the queue. That makes five
            // panels: the Wear unit plus the four queued.
            for (var i = 0; i < 4; i++)
            {
                world.Host.Wait(0.7f);
                Economy(0).Coin = 500;
                world.Host.Press("AssignArcher", 0f);
            }

            Assert.Equal(4, Singleton<UnitQueueHelper>.Instance.GetTeamQueue(0).Count);
            Assert.Equal(5, QueuePanel.Instance.soldierPanels.Count);
            world.Host.Wait(0.7f);
            Economy(0).Coin = 500;
            world.Host.Press("AssignCavalry", 0f);
            // The cavalry is refused. The queue stays at 4, the coin stays at 500 (nothing is
            // charged), and the error handler subscribed above records the message.
            Assert.Equal(4, Singleton<UnitQueueHelper>.Instance.GetTeamQueue(0).Count);
            Assert.Equal(500f, Coin(0), 3);
            Assert.Contains("The queue is full", errors);
        }

        private static TeamEconomy Economy(int team) => Singleton<EconomyHelper>.Instance.Economy[team];

        [Fact]
        public void EquippedInfantryMarchesAndBreaksTheEnemyCastle()
        {
            using var world = Match();
            var ended = -1;
            EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, team => ended = team);
            world.Host.Press("AssignInfantry", 0f);
            var unit = WearUnit(0);

            Equip(world, XItemTypes.Sword, XItemTypes.SwordRack);
            Equip(world, XItemTypes.Armor, XItemTypes.ArmorRack);
            Assert.Equal(2, unit.Equipments.Count);
            // With only two of its three items, the unit still holds the Wear slot.
            Assert.Same(unit, WearUnit(0));
            Equip(world, XItemTypes.Shield, XItemTypes.ShieldRack);

            // Complete: it leaves the Wear slot for the exit, and the queue moves up behind it.
            Assert.NotSame(unit, WearUnit(0));
            // Once the third item is on, the slot is refilled within 3 s by the Dummy type that
            // stands in the queue.
            Assert.True(world.Host.WaitFor(() => WearUnit(0) != null && WearUnit(0).Type == UnitTypes.Dummy, 3f));
            Assert.True(world.Host.WaitFor(() => unit.State == UnitState.Marching, 5f));
            Assert.True(unit.InWarZone);

            var castle = TeamHelper.GetCastle(1);
            Assert.True(world.Host.WaitFor(() => castle.Health < 1000f, 60f));
            Assert.Equal(UnitState.Attacking, unit.State);
            // Health equals 1000 less one hit, which ties the first drop to this unit alone.
            Assert.Equal(1000f - unit.Damage, castle.Health, 3);

            // Lowers the castle so exactly one hit of this unit's damage is left. GameEnded then
            // reports 1, the team whose castle broke, as CommanderDyingLosesTheGame reports 0 when
            // team 0 loses.
            castle.TakeDamage(castle.Health - unit.Damage, false);
            Assert.True(world.Host.WaitFor(() => ended == 1, 5f));
        }

        [Fact]
        public void UnitsFightAndAKilledUnitPaysTheOtherTeamItsShare()
        {
            using var world = Match("PVE");
            world.Host.Press("AssignInfantry", 0f);
            var unit = (Minion)WearUnit(0);
            Equip(world, XItemTypes.Sword, XItemTypes.SwordRack);
            Equip(world, XItemTypes.Armor, XItemTypes.ArmorRack);
            Equip(world, XItemTypes.Shield, XItemTypes.ShieldRack);
            Assert.True(world.Host.WaitFor(() => unit.State == UnitState.Marching, 5f));
            var coins = new float[2];
            // Balances are snapshotted when UnitDied is raised. The assert below finds the bounty
            // added after that snapshot.
            EventManager.SubscribeLocal<string>(LocalActionTypes.UnitDied, _ => { coins[0] = Coin(0); coins[1] = Coin(1); });

            // The CPU's first infantry and ours meet in the war zone and fight until one dies.
            Unit enemy = null;
            // The enemy is assigned inside the lambda, so it is set once WaitFor succeeds.
            Assert.True(world.Host.WaitFor(() => (enemy = UnityEngine.Object.FindObjectsOfType<Unit>().FirstOrDefault(x => x.Team == 1 && x.InWarZone)) != null, 10f));
            Assert.True(world.Host.WaitFor(() => unit.Target == enemy.transform, 40f));
            Assert.True(world.Host.WaitFor(() => unit.State == UnitState.Dead || enemy.State == UnitState.Dead, 30f));
            // The reward goes to 1 - dead.Team. For example, if the enemy (team 1) dies, team 0's
            // coin must be its snapshot plus 50.
            var dead = unit.State == UnitState.Dead ? unit : enemy;
            // ActiveIncomePercentage (50) of the infantry's price (100).
            Assert.Equal(coins[1 - dead.Team] + 50f, Coin(1 - dead.Team), 3);
        }

        [Fact]
        public void AWrongItemMakesTheUnitCryingTrash()
        {
            using var world = Match();
            world.Host.Press("AssignArcher", 0f);

            // Archers wear armor and an arbalet, no sword.
            Equip(world, XItemTypes.Sword, XItemTypes.SwordRack);

            // A wrong item turns the unit into Trash and keeps Archer in OldType. It strips the
            // equipment, and the Commander is left holding nothing.
            Assert.Equal(UnitTypes.Trash, WearUnit(0).Type);
            Assert.Equal(UnitTypes.Archer, WearUnit(0).OldType);
            Assert.Empty(WearUnit(0).Equipments);
            Assert.Null(Me.HeldGood);
        }

        [Fact]
        public void SiegeWeaponIsBuiltAtTheTentAndMarches()
        {
            using var world = Match();
            world.Host.Press("OrderSiegeWeapon", 0f);
            var tent = COHelper.Get(0, XItemTypes.Tent);
            Assert.True(tent.IsBusy);
            Assert.Equal(200f, Coin(0), 3);

            // The Tent's production time at its level (15 s).
            world.Host.Wait(14f);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Unit>(), x => x.Type == UnitTypes.SiegeWeapon);
            Unit siege = null;
            Assert.True(world.Host.WaitFor(() => (siege = UnityEngine.Object.FindObjectsOfType<Unit>().FirstOrDefault(x => x.Type == UnitTypes.SiegeWeapon)) != null, 2f));
            Assert.False(tent.IsBusy);
            Assert.True(world.Host.WaitFor(() => siege.InWarZone, 5f));
            Assert.Equal(400f, siege.Health);
            var start = siege.transform.position;
            world.Host.Wait(2f);
            // Moving more than 1 in 2 s shows it is marching, not standing.
            Assert.True(Vector3.Distance(start, siege.transform.position) > 1f);
        }

        [Fact]
        public void BallistaHitsUnitsWithinItsRadiusOnly()
        {
            using var world = Match("PVE");
            // The CPU's first infantry leaves its castle at second 5 of its script and stands at a wall of ours.
            Unit enemy = null;
            // Waits up to 60 s for any team 1 unit in the Attacking state, so its health is known
            // before the ballista fires.
            Assert.True(world.Host.WaitFor(() => (enemy = UnityEngine.Object.FindObjectsOfType<Unit>().FirstOrDefault(x => x.Team == 1 && x.State == UnitState.Attacking)) != null, 60f));
            var health = enemy.Health;

            // Interact at the ballista starts aiming: the marker shows at the castle's default target (the middle).
            var ballista = COHelper.Get(0, XItemTypes.Ballista);
            // Standing 2 to the left makes the ballista the active castle object.
            Me.transform.position = ballista.transform.position + new Vector3(-2, 0, 0);
            world.Host.Press("Horizontal", 0f);
            Assert.Same(ballista, OH.ActiveCastleObject());
            world.Host.Press("Interact", 0f);
            var marker = UnityEngine.Object.FindObjectOfType<BallistaTarget>();
            Assert.Equal(Vector3.zero, marker.transform.position);

            // The axes steer the marker (20 a second); a shot 20 short of the unit misses it.
            world.Host.Press("Horizontal", 1f, -1f);
            // One second of steering at -1 and 20 a second gives x = -20.
            Assert.Equal(-20f, marker.transform.position.x, 3);
            world.Host.Press("Fire1", 0f);
            world.Host.Wait(2f);
            Assert.Equal(health, enemy.Health);

            // Within the cooldown (3 s + 0.7 s) Fire1 does nothing; after it, a shot over the unit hits it.
            world.Host.Press("Horizontal", 0.3f, -1f);
            world.Host.Press("Fire1", 0f);
            world.Host.Wait(2f);
            Assert.Equal(health, enemy.Health);
            world.Host.Wait(0.5f);
            world.Host.Press("Fire1", 0f);
            world.Host.Wait(2f);
            Assert.Equal(health - 40f, enemy.Health, 3);

            // The marker stays within BallistaRange (59) of the ballista.
            world.Host.Press("Horizontal", 5f);
            Assert.Equal(59f, Vector3.Distance(marker.transform.position, ballista.transform.position), 2);

            world.Host.Press("Interact", 0f);
            // Unity's overloaded == reports a destroyed object as null. So this checks that
            // pressing Interact again removed the marker.
            Assert.True(marker == null);
            Assert.False(Me.IsInteracting);
        }

        [Fact]
        public void CommanderInTheWarZoneBoostsMinionsNearby()
        {
            using var world = Match();
            world.Host.Press("AssignInfantry", 0f);
            var unit = WearUnit(0);
            Equip(world, XItemTypes.Sword, XItemTypes.SwordRack);
            Equip(world, XItemTypes.Armor, XItemTypes.ArmorRack);
            Equip(world, XItemTypes.Shield, XItemTypes.ShieldRack);
            Assert.True(world.Host.WaitFor(() => unit.InWarZone, 5f));
            var damage = unit.Damage;

            Me.transform.position = unit.transform.position;
            Assert.True(world.Host.WaitFor(() => unit.Boosted, 1f));
            Assert.True(Me.IsBoosting);
            // The boost raises the unit's Damage while the Commander stands on it in the war zone.
            Assert.True(unit.Damage > damage);

            // Back inside its castle, the Commander's minions lose the boost.
            Me.transform.position = TeamHelper.GetCastle(0).transform.position;
            Assert.True(world.Host.WaitFor(() => !Me.IsBoosting, 1f));
            Assert.False(unit.Boosted);
            // Once the boost ends, damage returns to the exact value it had before.
            Assert.Equal(damage, unit.Damage, 3);
        }

        [Fact]
        public void CommanderDyingLosesTheGame()
        {
            using var world = Match();
            var ended = -1;
            EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, team => ended = team);

            // The enemy ballista's bolts (40 each) hit the Commander until it dies.
            var ballista = UnityEngine.Object.FindObjectsOfType<BallistaActivator>().First(x => x.Team == 1);
            ballista.Fire(Me.transform.position);
            world.Host.Wait(1.7f);
            // One bolt takes 200 to 160. Four more bolts of 40 kill the Commander, and the loop
            // allows up to six, stopping early on death.
            Assert.Equal(160f, Me.Health, 3);
            for (var i = 0; i < 6 && !Me.IsDead; i++)
            {
                ballista.Fire(Me.transform.position);
                world.Host.Wait(1.7f);
            }

            Assert.True(Me.IsDead);
            // The event carries the losing team, here the Commander's team 0.
            Assert.Equal(0, ended);
        }

        [Fact]
        public void CpuScriptSendsEquippedUnitsOfItsDifficulty()
        {
            using var world = Match("PVE", 2);
            var helper = Singleton<CPUGameHelper>.Instance;
            // Diffuclty is read as the game names it. Difficulty 2 selects the backend's script
            // list 2, which the step count is checked against.
            Assert.Equal(2, helper.Game.Diffuclty);
            Assert.Equal(world.Host.Backend.CpuScripts[2].Count, helper.Game.Steps.Count);
            Assert.Equal(2, helper.Game.Steps[0].SWORD);

            Assert.True(world.Host.WaitFor(() => WearUnit(1).Type == UnitTypes.Infantry, 8f));
            var unit = WearUnit(1);
            Assert.True(world.Host.WaitFor(() => unit.InWarZone, 10f));
            Assert.Equal(new[] { XItemTypes.Sword, XItemTypes.Armor, XItemTypes.Shield }, unit.Equipments.Select(x => x.Type));
            // All three items are at level 2, the value the first step gives for SWORD at this
            // difficulty.
            Assert.All(unit.Equipments, x => Assert.Equal(2, x.Level));
        }
    }
}
