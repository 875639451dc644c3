/*
 * Plays the forced tutorial of a new player (PlayedTutorial = 0) and checks its step machine: the
 * opening steps on their inputs, a scripted full playthrough that ends in the splash and then the
 * lobby, a refused action, skipping and stepping back, and the hacks a step runs. Tests read the
 * current step's title and box text through TutorialHelper. They jump between steps by calling its
 * private methods through reflection, so that steps need not be played. Fire raises a local
 * tutorial action the way an interaction would.
 */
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
        /// <summary>
        /// A player who has not played the tutorial signs in (and picks another role first); the lobby forces the
        /// tutorial, the match loads and the tutorial starts by itself.
        /// </summary>
        private static void StartForcedTutorial(World world, bool changeRole = false)
        {
            world.Host.Boot();
            // Waiting for the lobby object first gives the role change a point at which it can be
            // made before the lobby moves the player on to the match.
            Assert.True(world.Host.WaitFor(() => CPlayerHelper.Instance.Player.PlayerLobbyObject != null, 15f));
            if (changeRole)
            {
                world.Host.Click("LobbyUIManager.OnChangeCharacter", "true");
                // The role is taken in the lobby; the first test then checks that the match still
                // seats the player as Commander.
                Assert.Equal(PlayerType.Engineer, CPlayerHelper.Instance.Player.PlayerLobbyObject.Type);
            }

            Assert.True(world.Host.WaitFor(() => CPlayerHelper.GameIsLoadad(), 60f));
            // The extra 2.5 s after loading gives the tutorial time to start by itself before a
            // test reads Step.
            world.Host.Wait(2.5f);
        }

        private static TutorialHelper Helper => TutorialHelper.Instance;

        private static string Step => Helper.CurrentTutorialStep.Title;

        /// <summary>
        /// Reads the text of the current box's child named Instruction; if the box or that child is
        /// missing, the property throws.
        /// </summary>
        private static string Instruction => Helper.CurrentBox.transform.Find("Instruction").GetComponent<TMPro.TMP_Text>().text;

        private static CastleObject Object(XItemTypes type) => CTeamHelper.GetCastleObject(Teams.PLAYER, type);

        private static void Fire(InteractionType type, XItemTypes obj, XItem po = null, UnitTypes unit = UnitTypes.Unsetted)
        {
            // XItemTypes.None sends the action with a null asset id; any other type sends the
            // asset id of the player team's castle object of that type.
            EventManager.FireLocal<TutorialAction>(type, TutorialAction.Create(type, obj == XItemTypes.None ? null : Object(obj).AssetId, po, unit));
        }

        private static XItem Good(XItemTypes type, ProductionGoodState state)
        {
            return new XItem { Type = type, CurrentState = state };
        }

        private static void Invoke(string method, params object[] args)
        {
            // Instance | NonPublic reaches TutorialHelper's private methods; with an unknown name
            // GetMethod returns null and the call throws, which fails the test.
            typeof(TutorialHelper).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Helper, args);
        }

        [Fact]
        public void NewPlayerIsForcedIntoTheTutorialAndItsFirstStepsRun()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            // changeRole true picks Engineer in the lobby, yet the assertions expect the tutorial
            // match to seat the player as Commander.
            StartForcedTutorial(world, true);

            Assert.Equal(GameTypes.Tutorial, CPlayerHelper.Instance.Game.GameType);
            Assert.Equal(PlayerType.Commander, CPlayerHelper.Instance.Player.PlayerServerObject.Type);
            // The tutorial castle must start below full health.
            Assert.True(CTeamHelper.GetTeamCastle(0).Health < CTeamHelper.GetTeamCastle(0).MaxHealth);
            Assert.Equal("Welcome", Step);
            Assert.Equal("Welcome to your castle", Instruction);
            // The Welcome step's button image is disabled because that step waits on no key.
            Assert.False(Helper.CurrentBox.transform.Find("Button").GetComponent<UnityEngine.UI.Image>().enabled);

            // An informative step ends on its own after 6 s; the move step shows its key icon and ends on input.
            world.Host.Wait(6.5f);
            Assert.Equal("Move", Step);
            Assert.Equal("WASD", Helper.CurrentBox.transform.Find("Button").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.NotNull(Helper.CurrentArrow);
            // Holding Horizontal for 0.2 s is enough input to end the Move step.
            world.Host.Press("Horizontal", 0.2f);
            Assert.Equal("Soldier", Step);
            Assert.Equal("Order an infantry", Instruction);
            world.Host.Press("AssignInfantry", 0f);
            Assert.Equal("Minion", Step);
        }

        /// <summary>The README's typed lines after the tutorial starts, less the refused actions.</summary>
        private static readonly string[] Playthrough =
        {
            "wait 6",
            "press Horizontal 0.2",
            "press AssignInfantry",
            "wait 6.5",
            "press Horizontal 1.6", "press Interact", "wait 2",
            "press Horizontal 1.28 -1", "wait 15", "press Fire1", "wait 4", "press Fire1", "wait 4", "press Fire1", "wait 2",
            "press Interact", "press Vertical 1.6 -1", "press Horizontal 2 -1", "press PickUp",
            "press Vertical 0.5", "press Horizontal 0.03 -1", "press PickUp", "wait 5.5", "press PickUp",
            "press Vertical 0.4", "press Horizontal 0.03 -1", "press PickUp", "wait 4.5", "press PickUp",
            "press Vertical 1.6", "press Horizontal 0.03 -1", "press PickUp", "press Interact 3.5", "press PickUp",
            "press Vertical 0.5 -1", "press Horizontal 1.9", "press PickUp",
            "press Horizontal 0.5 -1", "press Vertical 1.1 -1", "press Horizontal 0.03 -1", "press PickUp 3", "wait 1",
            "press Vertical 0.4", "press Horizontal 0.03 -1", "press Carry", "press Horizontal 0.2", "press Carry",
            "press Vertical 0.4", "press Horizontal 0.3 -1", "press Carry 3.5", "wait 1",
            "click UIManager.OpenBuyMenu", "click UIManager.BuyItem ArbaletRack", "press Carry",
            "press Vertical 1.7 -1", "press Horizontal 0.2", "wait 6",
            "press Interact",
        };

        [Fact]
        public void TheTutorialIsPlayedThroughOnTheKeysAndItsEndLoadsTheSplash()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);
            var steps = new System.Collections.Generic.List<string>();
            // Each line is a typed command for Host.Execute: a wait in seconds, a key press with
            // an optional hold time, or a UI click with an optional argument.
            foreach (var line in Playthrough)
            {
                world.Host.Execute(line);
                // A title is recorded only when it differs from the last one, so each step appears
                // once across the many lines that play it; the check for a null Helper keeps a
                // missing TutorialHelper from throwing here.
                if (Helper != null && (steps.Count == 0 || steps.Last() != Step))
                {
                    steps.Add(Step);
                }
            }

            // Welcome is current before the first line, and the first wait 6 already moves on to
            // Move, so the recorded list starts at the second step; Skip(1) drops Welcome from
            // TutorialOrder to match, and every later step must appear in order.
            Assert.Equal(Helper.Missions.TutorialOrder.Select(x => x.Title).Skip(1), steps);
            // The ballista's three bolts killed the enemy's infantry before it could take the castle.
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Unit>(), x => x.Team == 1 && x.Type == UnitTypes.Infantry && x.Health > 0);
            // The ShieldRack must have been upgraded once during the playthrough.
            Assert.Equal(1, Object(XItemTypes.ShieldRack).Level);
            Assert.True(CTeamHelper.GetTeamCastle(0).Health > 0);

            // 7 s after the last line the splash scene must be active.
            world.Host.Wait(7f);
            Assert.Equal("SplashScene", SceneManager.GetActiveScene().name);

            // The tutorial's server ends with nobody online; the next sign-in goes to the lobby as a player who played it.
            Assert.True(world.Host.WaitFor(() => SceneManager.GetActiveScene().name == "LobbyScene", 30f));
            Assert.True(CPlayerHelper.Instance.Player.IsTutorialPlayed);
        }

        [Fact]
        public void AStepRefusesWhatItsCheckDoesNotAllow()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);
            var refusals = new System.Collections.Generic.List<string>();
            EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, x => refusals.Add(x.Message));
            // The object and the coin count are read before the press, so they can be compared
            // after it.
            var mold = OH.ActiveCastleObject();
            var coin = Singleton<EconomyHelper>.Instance.GetTeamsCoin(0);

            // The player starts facing the armor mold; holding PickUp asks to upgrade it, which the
            // Welcome step does not allow.
            world.Host.Press("PickUp", 3f);
            // Single shows that the three-second hold raised exactly one refusal.
            Assert.Equal("You need to fulfill your tutorial task", refusals.Single());
            Assert.Equal(XItemTypes.ArmorMold, mold.Type);
            Assert.Equal(0, mold.Level);
            // Equal coins show that the refused upgrade cost nothing.
            Assert.Equal(coin, Singleton<EconomyHelper>.Instance.GetTeamsCoin(0));
            Assert.Equal("Welcome", Step);
        }

        [Fact]
        public void SkipAndGoPreviousStepAndBurnedOutputGoesToTheTrash()
        {
            using var world = new World(s => s.PlayedTutorial = 0);
            StartForcedTutorial(world);
            var me = CPlayerHelper.Instance.Player.PlayerServerObject;

            // Skip goes on; Go previous steps back by the step's GoToPreviousStep (2 from Melted).
            while (Step != "Melted")
            {
                // Skips one step at a time until the title is Melted; the loop has no other exit.
                Invoke("SkipToNext", true, false);
            }

            Invoke("GoBackPreviousStep");
            Assert.Equal("Ore", Step);
            // Two skips from Ore lead back to Melted, since Go previous stepped back two from
            // there.
            Invoke("SkipToNext", true, false);
            Invoke("SkipToNext", true, false);

            // Burned output from the oven: the trash step with the burned text; putting it away
            // goes back two steps to take new ore.
            var oven = Object(XItemTypes.Oven);
            // CheckPickOutput is called directly with a Broken ore taken from the oven by this
            // player, as a pick-up from the oven would pass it.
            Invoke("CheckPickOutput", PlayerAction.Create(oven.AssetId, Good(XItemTypes.Ore, ProductionGoodState.Broken), me.PlayerId, 0));
            Assert.Equal("Trash", Step);
            Assert.Equal("The ore burned: throw it in the trash", Instruction);
            // Putting the broken ore in the trash ends the Trash step, and the tutorial returns to
            // Ore.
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
                // Reaching Ballista starts that step's hack; 1.5 s later at least one team 1 unit
                // must be Ready.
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
            // Example: with MaxHealth 1000 and Health 800 before the wait, the castle must stand
            // at 750, compared to three decimal places, and have at least one broken wall.
            Assert.Equal(health - castle.MaxHealth * 0.05f, castle.Health, 3);
            Assert.NotEmpty(castle.BrokenWalls);

            var rack = Object(XItemTypes.SwordRack);
            // One Ready sword is stored so the hack has a good to break; Single below also
            // requires that exactly one is stored.
            rack.StoredObjects.AddMultipleToStorage(XItemTypes.Sword, ProductionGoodState.Ready, 1, rack, 0);
            var step = new TutorialActions { HackType = TutorialActions.HackAction.BreakItem, CastleObjectId = rack.AssetId };
            // DoHack is private and returns an IEnumerator, so it is fetched through reflection
            // and run as a coroutine on the helper; the step carries only the hack type and the
            // target's asset id.
            Helper.StartCoroutine((System.Collections.IEnumerator)typeof(TutorialHelper).GetMethod("DoHack", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Helper, new object[] { step }));
            world.Host.Wait(1.5f);
            Assert.Equal(ProductionGoodState.Broken, rack.StoredObjects.Values.Single().CurrentState);
        }
    }
}
