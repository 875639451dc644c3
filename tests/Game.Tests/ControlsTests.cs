using System;
using System.Linq;
using Backend;
using Start;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    /// <summary>
    /// A running match joined as one role of team 0, with the local player's hands: walking with the
    /// axes, facing an object and pressing the keys the InputHelper reads.
    /// </summary>
    public sealed class Match : IDisposable
    {
        public readonly World World = new World();

        public Match(PlayerType role)
        {
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            World.Host.Backend.Players[me] = new BackendPlayer { SteamId = me, PlayedTutorial = 1 };
            World.Host.Boot();
            Assert.True(World.Host.WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScene", 10f));
            var game = new BackendGame
            {
                GameId = 51, Guid = Guid.NewGuid().ToString(), Type = "PVP", Port = World.FreePort(),
                Players = Newtonsoft.Json.JsonConvert.SerializeObject(new[]
                {
                    new { SteamId = me, NickName = "Me", Team = 0, Role = role, Runes = new int[0] },
                    new { SteamId = "300", NickName = "Mate", Team = 0, Role = role == PlayerType.Engineer ? PlayerType.Commander : PlayerType.Engineer, Runes = new int[0] },
                    new { SteamId = "200", NickName = "Rival", Team = 1, Role = PlayerType.Commander, Runes = new int[0] }
                })
            };
            World.Host.Backend.Games.Add(game);
            GameServerSetup.Start(World.Host, game.GameId);
            Assert.True(World.Host.WaitFor(() => game.Status == "OPENED", 10f));
            var helper = CPlayerHelper.Instance;
            helper.Game.SERVER_ADDRESS = game.Address;
            helper.Game.SERVER_PORT = game.Port;
            helper.Game.GameType = GameTypes.PVP;
            helper.Player.Type = role;
            ScreenManager.Instance.Open(Screens.GAME);
            Assert.True(World.Host.WaitFor(() => CPlayerHelper.GameIsLoadad(), 20f));
            Assert.True(World.Host.WaitFor(() => Castle.CoolDownIsEnded && !Hands.Busy, 15f));
        }

        public GamePlayer Me => (GamePlayer)CPlayerHelper.Instance.Player.PlayerServerObject;
        public CharacterControl Hands => Me.GetComponentInChildren<CharacterControl>();
        public Castle Castle => TeamHelper.GetCastle(0);

        public CastleObject Object(XItemTypes type) => COHelper.Get(0, type);

        /// <summary>Stands a step and a half east of the point and turns to it with the axis, as the player would.</summary>
        public void Face(Vector3 point, float axis = -1f)
        {
            var from = point + new Vector3(-1.5f * axis, 0, 0);
            Me.transform.position = from;
            Input.SetAxis("Horizontal", axis);
            World.Host.Wait(Engine.FrameTime);
            Input.SetAxis("Horizontal", 0f);
            Me.transform.position = from;
            World.Host.Wait(Engine.FrameTime);
        }

        public void Face(CastleObject target)
        {
            Face(target.transform.position);
            Assert.Same(target, OH.ActiveCastleObject());
        }

        /// <summary>A tap of PickUp at the object: a pick when empty-handed, a put when holding a good.</summary>
        public void PickOrPut(XItemTypes at, float wait = 0.3f)
        {
            Face(Object(at));
            Press("PickUp");
            Wait(wait);
        }

        public void Press(string key, float seconds = 0f) => World.Host.Press(key, seconds);

        public void Wait(float seconds) => World.Host.Wait(seconds);

        public void Dispose() => World.Dispose();
    }

    public class ControlsTests
    {
        [Fact]
        public void Explore2()
        {
            using var match = new Match(PlayerType.Blacksmith);
            void Show(string what, CastleObject co)
            {
                Console.WriteLine("## " + what + " -> level " + co?.Level + " pos " + co?.transform.position + " moving " + co?.Moving + " coin " + match.Castle.Coin
                    + " held " + match.Me.HeldGood?.Type + " carrying " + match.Me.IsCarrying + " busy " + match.Hands.Busy + " alive " + (co != null));
            }

            var oven = match.Object(XItemTypes.Oven);
            match.Face(oven);
            match.Press("PickUp", 3f);
            match.Wait(1f);
            Show("upgrade oven", oven);
            var mold = match.Object(XItemTypes.SwordMold);
            match.Face(mold);
            match.Press("Carry", 3f);
            match.Wait(1f);
            Show("sell mold", mold);
            match.Face(oven);
            match.Press("Carry");
            match.Wait(0.5f);
            Show("carry oven", oven);
            Input.SetAxis("Horizontal", 1f);
            match.Wait(0.5f);
            Input.SetAxis("Horizontal", 0f);
            match.Press("Rotate");
            match.Press("Carry");
            match.Wait(0.5f);
            Show("drop oven", oven);
            match.Hands.CH.RequestBuyItem(XItemTypes.SwordMold);
            match.Wait(0.5f);
            var bought = UnityEngine.Object.FindObjectsOfType<CastleObject>().Where(x => x.Type == XItemTypes.SwordMold).ToList();
            Show("bought " + bought.Count, bought.LastOrDefault());
            match.Press("Carry");
            match.Wait(0.5f);
            Show("placed", bought.LastOrDefault());
            match.Face(match.Object(XItemTypes.Ladder));
            match.Press("Interact", 2f);
            match.Wait(1f);
            Show("climb", match.Object(XItemTypes.Ladder));
            Console.WriteLine("## me at " + match.Me.transform.position);
            match.Press("J");
            match.Wait(1f);
            Show("dance", null);
        }

        [Fact]
        public void Explore()
        {
            using var match = new Match(PlayerType.Blacksmith);
            void Step(XItemTypes at, string key, float hold, float wait)
            {
                match.Face(match.Object(at));
                Assert.Same(match.Object(at), OH.ActiveCastleObject());
                match.Press(key, hold);
                match.Wait(wait);
                Console.WriteLine("## " + at + " " + key + " -> held " + match.Me.HeldGood?.Type + " " + match.Me.HeldGood?.CurrentState
                    + " | stored " + string.Join(",", match.Object(at).StoredObjects.Values.Select(x => x.Type + ":" + x.CurrentState)));
            }

            Step(XItemTypes.OreSource, "PickUp", 0, 0.5f);
            Step(XItemTypes.Oven, "PickUp", 0, 5.5f);
            Step(XItemTypes.Oven, "PickUp", 0, 0.5f);
            Step(XItemTypes.SwordMold, "PickUp", 0, 4.5f);
            Step(XItemTypes.SwordMold, "PickUp", 0, 0.5f);
            Step(XItemTypes.Anvil, "PickUp", 0, 0.5f);
            Step(XItemTypes.Anvil, "Interact", 3.5f, 0.5f);
            Step(XItemTypes.Anvil, "PickUp", 0, 0.5f);
            Step(XItemTypes.SwordRack, "PickUp", 0, 0.5f);
        }
    }
}
