using System.Linq;
using System.Reflection;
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
            Assert.Equal("Soldier", Step);
            Assert.Equal("Order an infantry", Instruction);
            world.Host.Press("AssignInfantry", 0f);
            Assert.Equal("Minion", Step);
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

            Fire(InteractionType.AssignSoldier, XItemTypes.None, null, UnitTypes.Archer);
            Assert.Equal("Soldier", Step);
            Fire(InteractionType.AssignSoldier, XItemTypes.None, null, UnitTypes.Infantry);
            Assert.Equal("Minion", Step);
            world.Host.Wait(6.5f);

            Fire(InteractionType.Interact, XItemTypes.Ballista);
            Assert.Equal("Map", Step);
            world.Host.Wait(1.5f);
            Assert.Equal("Fire", Step);
            Fire(InteractionType.FireBallista, XItemTypes.Ballista);
            Assert.Equal("Walls", Step);
            world.Host.Wait(6.5f);

            Fire(InteractionType.Climb, XItemTypes.Ladder);
            Assert.Equal("Info", Step);
            Fire(InteractionType.InfoPanel, XItemTypes.Tent);
            Fire(InteractionType.Interact, XItemTypes.Tent);
            Assert.Equal("Ore", Step);
            Fire(InteractionType.Pick, XItemTypes.OreSource, Good(XItemTypes.Ore, ProductionGoodState.Raw));
            Fire(InteractionType.Put, XItemTypes.Oven, Good(XItemTypes.Ore, ProductionGoodState.Raw));
            Fire(InteractionType.Pick, XItemTypes.Oven, Good(XItemTypes.Ore, ProductionGoodState.Unready));
            Fire(InteractionType.Put, XItemTypes.SwordMold, Good(XItemTypes.Ore, ProductionGoodState.Unready));
            Fire(InteractionType.Pick, XItemTypes.SwordMold, Good(XItemTypes.Sword, ProductionGoodState.Unready));
            Fire(InteractionType.Put, XItemTypes.Anvil, Good(XItemTypes.Sword, ProductionGoodState.Unready));
            Assert.Equal("Forge", Step);

            // The forge step ends when the anvil's good comes out Unready or Ready.
            var anvil = Object(XItemTypes.Anvil);
            anvil.StoredObjects.AddMultipleToStorage(XItemTypes.Sword, ProductionGoodState.Ready, 1, anvil, 0);
            world.Host.Wait(0.2f);
            EventManager.FireLocal<PlayerAction>(LocalActionTypes.EndInteract, PlayerAction.Create(anvil.AssetId, null, me.PlayerId, 0));
            Assert.Equal("Sword", Step);
            Fire(InteractionType.Pick, XItemTypes.Anvil, Good(XItemTypes.Sword, ProductionGoodState.Ready));
            castle.EquipMinion(0, Good(XItemTypes.Sword, ProductionGoodState.Ready));
            Assert.Equal("Upgrade", Step);

            Fire(InteractionType.Upgrade, XItemTypes.ShieldRack);
            Fire(InteractionType.Move, XItemTypes.ArmorRack);
            Assert.Equal("Sell", Step);
            Fire(InteractionType.Sell, XItemTypes.ArbaletRack);
            Assert.Equal("Buy", Step);
            Fire(InteractionType.Buy, XItemTypes.SwordRack);
            Fire(InteractionType.BuyPlace, XItemTypes.SwordRack);
            Assert.Equal("Buy", Step);
            Fire(InteractionType.Buy, XItemTypes.ArbaletRack);
            Fire(InteractionType.BuyPlace, XItemTypes.ArbaletRack);
            Assert.Equal("Done", Step);

            world.Host.Wait(7f);
            Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);

            // The tutorial's server ends with nobody online; the next sign-in goes to the lobby as a player who played it.
            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "LobbyScene", 30f));
            Assert.True(CPlayerHelper.Instance.Player.IsTutorialPlayed);
        }

        [Fact]
        public void StepsRefuseOtherActionsAndBurnedOutputGoesToTheTrash()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);
            var me = CPlayerHelper.Instance.Player.PlayerServerObject;
            Invoke("SkipToNext", true, false);
            Invoke("SkipToNext", true, false);
            Assert.Equal("Soldier", Step);

            // CheckLimitation's allow-list: only the step's action passes.
            var sent = false;
            me.SendRequest(RequestType.Sell, Object(XItemTypes.ArbaletRack), null, () => sent = true);
            Assert.False(sent);
            Assert.Equal("You need to fulfill your tutorial task", Singleton<PgPermissionHelper>.Instance.Check(RequestType.Sell, me, Object(XItemTypes.ArbaletRack), null).Message);
            Assert.Equal("You need to fulfill your tutorial task", Singleton<PgPermissionHelper>.Instance.Check(RequestType.Climb, me, Object(XItemTypes.Ladder), null).Message);
            Assert.True(Helper.CheckLimitation(UnitTypes.Infantry));
            Assert.False(Helper.CheckLimitation(UnitTypes.Archer));
            Assert.False(Helper.CheckLimitationForBuy(XItemTypes.SwordRack));

            // Skip goes on; Go previous steps back by the step's GoToPreviousStep (2 from Melted).
            while (Step != "Melted")
            {
                Invoke("SkipToNext", true, false);
            }

            Invoke("GoBackPreviousStep");
            Assert.Equal("Ore", Step);
            Invoke("SkipToNext", true, false);
            Invoke("SkipToNext", true, false);

            // Burned output from the oven: the trash step with the burned text; putting it away
            // goes back two steps to take new ore.
            var oven = Object(XItemTypes.Oven);
            Invoke("CheckPickOutput", PlayerAction.Create(oven.AssetId, Good(XItemTypes.Ore, ProductionGoodState.Broken), me.PlayerId, 0));
            Assert.Equal("Trash", Step);
            Assert.Equal("The ore burned: throw it in the trash", Instruction);
            Fire(InteractionType.Put, XItemTypes.Trash, Good(XItemTypes.Ore, ProductionGoodState.Broken));
            Assert.Equal("Ore", Step);
        }

        [Fact]
        public void HacksDamageTheWallsSendAnEnemyAndBreakTheStepsGood()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);
            while (Step != "Ballista")
            {
                Invoke("SkipToNext", true, false);
            }

            world.Host.Wait(1.5f);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<Unit>(), x => x.Team == 1 && x.State == UnitState.Ready);

            while (Step != "Walls")
            {
                Invoke("SkipToNext", true, false);
            }

            var castle = CTeamHelper.GetTeamCastle(0);
            var health = castle.Health;
            world.Host.Wait(1.5f);
            Assert.Equal(health - castle.MaxHealth * 0.05f, castle.Health, 3);
            Assert.NotEmpty(castle.BrokenWalls);

            var rack = Object(XItemTypes.SwordRack);
            rack.StoredObjects.AddMultipleToStorage(XItemTypes.Sword, ProductionGoodState.Ready, 1, rack, 0);
            var step = new TutorialActions { HackType = TutorialActions.HackAction.BreakItem, CastleObjectId = rack.AssetId };
            Helper.StartCoroutine((System.Collections.IEnumerator)typeof(TutorialHelper).GetMethod("DoHack", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Helper, new object[] { step }));
            world.Host.Wait(1.5f);
            Assert.Equal(ProductionGoodState.Broken, rack.StoredObjects.Values.Single().CurrentState);
        }
    }
}
