using System;
using System.Linq;
using System.Reflection;
using Backend;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        /// <summary>A player who has not played the tutorial signs in; the lobby forces it and the match loads.</summary>
        private static void StartForcedTutorial(World world)
        {
            world.Host.Boot();
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.GameIsLoadad(), 60f));
            world.Host.Click("TutorialHelper.StartTutorial", null);
            world.Host.Wait(2.5f);
        }

        private static TutorialHelper Helper => TutorialHelper.Instance;

        private static string Step => Helper.CurrentTutorialStep.Title;

        private static string Instruction => Helper.CurrentBox.transform.Find("Instruction").GetComponent<TMPro.TMP_Text>().text;

        private static CastleObject Object(XItemTypes type) => CTeamHelper.GetCastleObject(Teams.PLAYER, type);

        private static void Fire(InteractionType type, XItemTypes obj, XItem po = null, UnitTypes unit = UnitTypes.Unsetted)
        {
            EventManager.FireLocal<TutorialAction>(type, TutorialAction.Create(type, obj == XItemTypes.None ? null : Object(obj).AssetId, po, unit));
        }

        private static XItem Good(XItemTypes type, ProductionGoodState state)
        {
            return new XItem { Type = type, CurrentState = state };
        }

        private static void Invoke(string method, params object[] args)
        {
            typeof(TutorialHelper).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Helper, args);
        }

        [Fact]
        public void NewPlayerIsForcedIntoTheTutorialAndItsFirstStepsRun()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);

            Assert.Equal(GameTypes.Tutorial, CPlayerHelper.Instance.Game.GameType);
            Assert.Equal(PlayerType.Commander, CPlayerHelper.Instance.Player.PlayerServerObject.Type);
            Assert.True(CTeamHelper.GetTeamCastle(0).Health < CTeamHelper.GetTeamCastle(0).MaxHealth);
            Assert.Equal("Welcome", Step);
            Assert.Equal("Welcome to your castle", Instruction);
            Assert.False(Helper.CurrentBox.transform.Find("Button").GetComponent<UnityEngine.UI.Image>().enabled);

            // An informative step ends on its own after 6 s; the move step shows its key icon and ends on input.
            world.Host.Wait(6.5f);
            Assert.Equal("Move", Step);
            Assert.Equal("WASD", Helper.CurrentBox.transform.Find("Button").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.NotNull(Helper.CurrentArrow);
            world.Host.Press("Horizontal", 0.2f);
            Assert.Equal("Ladder", Step);
            Assert.Equal("Climb the ladder", Instruction);
        }

        [Fact]
        public void EveryStepAdvancesOnTheEventTheGameFiresAndTheEndLoadsTheSplash()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);
            var castle = CTeamHelper.GetTeamCastle(0);
            var me = CPlayerHelper.Instance.Player.PlayerServerObject;
            world.Host.Wait(6.5f);
            world.Host.Press("Horizontal", 0.2f);

            Fire(InteractionType.Climb, XItemTypes.Ladder);
            Assert.Equal("Info", Step);
            Fire(InteractionType.InfoPanel, XItemTypes.Tent);
            Fire(InteractionType.Interact, XItemTypes.Tent);
            Assert.Equal("Soldier", Step);
            Fire(InteractionType.AssignSoldier, XItemTypes.None, null, UnitTypes.Archer);
            Assert.Equal("Soldier", Step);
            Fire(InteractionType.AssignSoldier, XItemTypes.None, null, UnitTypes.Infantry);
            Assert.Equal("Minion", Step);
            world.Host.Wait(6.5f);

            Assert.Equal("Ore", Step);
            castle.ActivatePick(Object(XItemTypes.OreSource).AssetId, Good(XItemTypes.Ore, ProductionGoodState.Raw), me.PlayerId, 0);
            castle.ActivatePut(Object(XItemTypes.Oven).AssetId, Good(XItemTypes.Ore, ProductionGoodState.Raw), me.PlayerId, 0);
            castle.ActivatePick(Object(XItemTypes.Oven).AssetId, Good(XItemTypes.Ore, ProductionGoodState.Unready), me.PlayerId, 0);
            castle.ActivatePut(Object(XItemTypes.SwordMold).AssetId, Good(XItemTypes.Ore, ProductionGoodState.Unready), me.PlayerId, 0);
            castle.ActivatePick(Object(XItemTypes.SwordMold).AssetId, Good(XItemTypes.Sword, ProductionGoodState.Unready), me.PlayerId, 0);
            castle.ActivatePut(Object(XItemTypes.Anvil).AssetId, Good(XItemTypes.Sword, ProductionGoodState.Unready), me.PlayerId, 0);
            Assert.Equal("Forge", Step);

            // The forge step ends when the anvil's good comes out Unready or Ready.
            var anvil = Object(XItemTypes.Anvil);
            anvil.StoredObjects.AddMultipleToStorage(XItemTypes.Sword, ProductionGoodState.Ready, 1, anvil, 0);
            world.Host.Wait(0.2f);
            EventManager.FireLocal<PlayerAction>(LocalActionTypes.EndInteract, PlayerAction.Create(anvil.AssetId, null, me.PlayerId, 0));
            Assert.Equal("Sword", Step);
            castle.ActivatePick(anvil.AssetId, Good(XItemTypes.Sword, ProductionGoodState.Ready), me.PlayerId, 0);
            castle.EquipMinion(0, Good(XItemTypes.Sword, ProductionGoodState.Ready));
            Assert.Equal("Ballista", Step);

            Fire(InteractionType.Interact, XItemTypes.Ballista);
            Assert.Equal("Map", Step);
            world.Host.Wait(1.5f);
            Assert.Equal("Fire", Step);
            Fire(InteractionType.FireBallista, XItemTypes.Ballista);
            Assert.Equal("Walls", Step);
            world.Host.Wait(6.5f);

            Fire(InteractionType.Upgrade, XItemTypes.ShieldRack);
            castle.ActivateDrop(Object(XItemTypes.ArmorRack).AssetId, me.PlayerId, 0, false);
            Assert.Equal("Sell", Step);
            Fire(InteractionType.Sell, XItemTypes.ArbaletRack);
            Assert.Equal("Buy", Step);
            Fire(InteractionType.Buy, XItemTypes.SwordRack);
            castle.ActivateDrop(Object(XItemTypes.SwordRack).AssetId, me.PlayerId, 0, false);
            Assert.Equal("Buy", Step);
            Fire(InteractionType.Buy, XItemTypes.ArbaletRack);
            castle.ActivateDrop(Object(XItemTypes.ArbaletRack).AssetId, me.PlayerId, 0, false);
            Assert.Equal("Done", Step);

            world.Host.Wait(7f);
            Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);
        }
    }
}
