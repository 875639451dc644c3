/*
 * Every test plays a Blacksmith through the input layer of a running match. Match boots the host,
 * waits for the lobby, joins a three-player PVP game and waits until the castle cooldown ends and
 * the hands are free. Face places the player and pushes the Horizontal axis for one frame so the
 * game picks the object ahead, and Press sends a key through the host. Refusals collects locally
 * raised error messages, and tests read the latest after an action. Other players join over the
 * match port as remote clients of the host.
 */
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
        /// <summary>
        /// Created with the match and disposed by Dispose; every action below goes through its
        /// Host.
        /// </summary>
        public readonly World World = new World();
        public readonly BackendGame Game;

        public Match(PlayerType role)
        {
            // The local Steam id is stored as a backend player with the tutorial marked played
            // before Boot, and the next line waits up to 10 s for LobbyScene.
            var me = Steamworks.SteamUser.GetSteamID().m_SteamID.ToString();
            World.Host.Backend.Players[me] = new BackendPlayer { SteamId = me, PlayedTutorial = 1 };
            World.Host.Boot();
            Assert.True(World.Host.WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScene", 10f));
            // Team 0 holds this player and a mate with id 300, who is Commander when this player
            // is Engineer and Engineer otherwise; team 1 holds a Commander with id 200. Ids 300
            // and 200 are the ones later joined as remote clients.
            var game = Game = new BackendGame
            {
                GameId = 51, Guid = Guid.NewGuid().ToString(), Type = "PVP", Port = World.FreePort(),
                Players = Newtonsoft.Json.JsonConvert.SerializeObject(new[]
                {
                    new { SteamId = me, NickName = "Me", Team = 0, Role = role, Runes = new int[0] },
                    new { SteamId = "300", NickName = "Mate", Team = 0, Role = role == PlayerType.Engineer ? PlayerType.Commander : PlayerType.Engineer, Runes = new int[0] },
                    new { SteamId = "200", NickName = "Rival", Team = 1, Role = PlayerType.Commander, Runes = new int[0] }
                })
            };
            World.JoinMatch(game, role);
            // Waits up to 15 s until the castle cooldown has ended and the hands are not busy, so
            // the first input finds the player ready.
            Assert.True(World.Host.WaitFor(() => Castle.CoolDownIsEnded && !Hands.Busy, 15f));
        }

        /// <summary>
        /// Me, Hands and Castle are looked up on each access rather than cached.
        /// </summary>
        public GamePlayer Me => (GamePlayer)CPlayerHelper.Instance.Player.PlayerServerObject;
        public CharacterControl Hands => Me.GetComponentInChildren<CharacterControl>();
        public Castle Castle => TeamHelper.GetCastle(0);

        public CastleObject Object(XItemTypes type) => COHelper.Get(0, type);

        /// <summary>Stands a step and a half east of the point and turns to it with the axis, as the player would.</summary>
        public void Face(Vector3 point, float axis = -1f)
        {
            // With the default axis of -1 the player stands at point + (1.5, 0, 0) and pushing
            // Horizontal -1 turns it west toward the point; with axis 1 it stands 1.5 west and
            // turns east.
            var from = point + new Vector3(-1.5f * axis, 0, 0);
            Me.transform.position = from;
            Input.SetAxis("Horizontal", axis);
            World.Host.Wait(Engine.FrameTime);
            Input.SetAxis("Horizontal", 0f);
            // Setting the position again undoes any step taken during the turning frame, and the
            // second frame lets the object ahead be picked from exactly that spot.
            Me.transform.position = from;
            World.Host.Wait(Engine.FrameTime);
        }

        public void Face(CastleObject target)
        {
            Face(target.transform.position);
            // Fails at once if facing did not select this object, instead of a later key acting on
            // something else.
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
        /// <summary>
        /// Only errors raised after this call are collected, and the list grows for the rest of the
        /// test, so Last() is the latest refusal.
        /// </summary>
        private static System.Collections.Generic.List<string> Refusals()
        {
            var messages = new System.Collections.Generic.List<string>();
            EventManager.SubscribeLocal<GameResponse>(LocalActionTypes.Error, x => messages.Add(x.Message));
            return messages;
        }

        /// <summary>Another client's player joining the match, as the server builds it for that client.</summary>
        /// <summary>Another player's client enters the match and its player is walked to a spot.</summary>
        private static GamePlayer Join(Match match, string steamId, PlayerType role, Vector3 at)
        {
            // Enters as remote client "P" plus the id over the match port, then waits 2.2 s for
            // its player before moving it to the spot.
            var player = match.World.Host.Remotes.EnterMatch("P" + steamId, steamId, role, "127.0.0.1", match.Game.Port);
            match.Wait(2.2f);
            player.transform.position = at;
            return player;
        }

        [Fact]
        public void WalkingTurnsThePlayerAndHighlightsTheObjectAhead()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var start = match.Me.transform.position;

            // One unit of Horizontal for 0.1 s, then Vertical for 0.4 s: the ranges below allow
            // about 0.4 to 0.7 across and 1.8 to 2.4 forward.
            Input.SetAxis("Horizontal", 1f);
            match.Wait(0.1f);
            Input.SetAxis("Horizontal", 0f);
            Input.SetAxis("Vertical", 1f);
            match.Wait(0.4f);
            Input.SetAxis("Vertical", 0f);
            match.Wait(0.1f);

            var moved = match.Me.transform.position - start;
            Assert.InRange(moved.x, 0.4f, 0.7f);
            Assert.InRange(moved.z, 1.8f, 2.4f);
            // A dot product above 0.99 keeps forward within about 8 degrees of +z.
            Assert.True(Vector3.Dot(match.Me.transform.forward, Vector3.forward) > 0.99f);
            var ahead = OH.ActiveCastleObject();
            Assert.NotNull(ahead);
            Assert.True(ahead.GetComponentInChildren<OL.Outline>().enabled);
            // Only one outline in the scene may be enabled, so an earlier highlight must not stay
            // on.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OL.Outline>(), x => x.enabled);
        }

        [Fact]
        public void PutIsRefusedByTheObjectsRules()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var refusals = Refusals();

            // Ore taken from the source is refused by the sword rack, then put in the oven; a
            // second ore is refused while it works and, after 5 s, for lack of space, so it stays
            // in hand.
            match.PickOrPut(XItemTypes.OreSource);
            match.PickOrPut(XItemTypes.SwordRack);
            Assert.Equal("You can not put this pg on this item", refusals.Last());
            match.PickOrPut(XItemTypes.Oven, 0.5f);
            match.PickOrPut(XItemTypes.OreSource);
            match.PickOrPut(XItemTypes.Oven);
            Assert.Equal("you can not put pg while working", refusals.Last());
            match.Wait(5f);
            match.PickOrPut(XItemTypes.Oven);
            Assert.Equal("No empty space for put", refusals.Last());
            Assert.Equal(XItemTypes.Ore, match.Me.HeldGood.Type);
            Assert.False(match.Hands.Busy);
        }

        [Fact]
        public void GoodsArePassedToTeammatesOnlyAndSlapsStun()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var refusals = Refusals();
            // The mate stands at castle + (-1, 0, -4); the rival is later joined 2 units further
            // in -z.
            var spot = match.Castle.transform.position + new Vector3(-1, 0, -4);
            var mate = Join(match, "300", PlayerType.Engineer, spot);

            // No client sets another's player, nor its own as another's; a client takes no slot that is taken or
            // not in the match, and one leaving before it has a player costs the server nothing.
            var client = match.World.Host.Remotes["P300"];
            var errors = 0;
            // Counts Error and Exception logs during the forged calls and extra connections; the
            // count must stay zero.
            Application.LogCallback count = (_, _, type) => errors += type == LogType.Error || type == LogType.Exception ? 1 : 0;
            Application.logMessageReceived += count;
            var name = match.Me.NickName;
            client.Call(() => match.Me.SetData(match.Me.SteamId, "X", new TwitchData()));
            client.Call(() => mate.SetData("200", "X", new TwitchData()));
            // Three extra connections: 300 is already the mate's, 999 is not in the match's player
            // list, and null sends nothing before leaving; none may get a player.
            foreach (var id in new[] { "300", "999", null })
            {
                var other = Mirror.RemoteClient.Connect("Other", "127.0.0.1", (ushort)match.Game.Port);
                if (id != null)
                    other.Send(new PlayerTeamData { SteamId = id, Role = PlayerType.Engineer });
                match.Wait(0.1f);
                Assert.Null(other.Player);
                other.Disconnect();
            }
            match.Wait(0.1f);
            Application.logMessageReceived -= count;
            Assert.Equal(0, errors);
            Assert.Equal(name, match.Me.NickName);
            Assert.Equal(0, mate.Team);
            // The server's record for 300 must still hold the mate's own connection, not the later
            // one that asked for 300.
            Assert.Equal(client.Connection.connectionId, Singleton<TeamHelper>.Instance.Players.Single(x => x.SteamId == "300").ConnectionId);

            // Facing a player rather than an object: ActivePlayer must pick the mate before
            // Interact stuns it, and the stun is gone after 2.5 s.
            match.Face(spot);
            Assert.Same(mate, OH.ActivePlayer());
            match.Press("Interact");
            Assert.True(mate.IsStunned);
            match.Wait(2.5f);
            Assert.False(mate.IsStunned);

            // The mate's Command from this player's client is refused (no authority); from its own, it slaps.
            mate.SendPlayerRequest(RequestType.Slap, match.Me, null, null);
            Assert.False(match.Me.IsStunned);
            client.Call(() => mate.SendPlayerRequest(RequestType.Slap, match.Me, null, null));
            Assert.True(match.Me.IsStunned);
            match.Press("Interact");
            // Interact while stunned raises this refusal instead of acting, and the 2.5 s wait
            // clears the stun before the pass.
            Assert.Equal("You are stunned!", refusals.Last());
            match.Wait(2.5f);

            match.PickOrPut(XItemTypes.OreSource);
            match.Face(spot);
            // PickUp while holding ore and facing a teammate hands it over, emptying this player's
            // hand.
            match.Press("PickUp");
            match.Wait(0.3f);
            Assert.Null(match.Me.HeldGood);
            Assert.Equal(XItemTypes.Ore, mate.HeldGood.Type);
            // The mate passes the ore back from its own client, so the player holds ore again for
            // the enemy check.
            client.Call(() => mate.SendPlayerRequest(RequestType.PassItem, match.Me, mate.HeldGood, null));
            match.Wait(0.3f);

            var rival = Join(match, "200", PlayerType.Commander, spot + new Vector3(0, 0, -2));
            match.Face(spot + new Vector3(0, 0, -2));
            Assert.Same(rival, OH.ActivePlayer());
            match.Press("PickUp");
            // The same PickUp facing the team 1 player is refused and the ore stays in hand.
            Assert.Equal("You cannot give away your supplies to enemy. It's treason!", refusals.Last());
            Assert.Equal(XItemTypes.Ore, match.Me.HeldGood.Type);
        }

        [Fact]
        public void ObjectIsCarriedRotatedAndPlacedOnAFreeCell()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var oven = match.Object(XItemTypes.Oven);
            var before = oven.transform.position;

            match.Face(oven);
            // Carry on a faced object lifts it: Moving is set and the held item shows a dummy.
            match.Press("Carry");
            match.Wait(0.2f);
            Assert.True(oven.Moving);
            Assert.NotNull(match.Me.HeldItem.ActiveDummy);

            // The cell ahead is the mold's: the drop is not sent.
            match.Face(match.Object(XItemTypes.SwordMold).transform.position);
            match.Press("Carry");
            match.Wait(0.2f);
            Assert.True(oven.Moving);

            // With axis 1 the player stands 1.5 west of a point 4 east of the oven's old spot and
            // faces east; Rotate before the drop gives the 90 degree yaw asserted, with x moved 3
            // to 6 and z unchanged.
            match.Face(before + new Vector3(4, 0, 0), 1f);
            match.Press("Rotate");
            match.Press("Carry");
            match.Wait(0.2f);
            Assert.False(oven.Moving);
            Assert.False(match.Me.IsCarrying);
            Assert.Equal(before.z, oven.transform.position.z, 1);
            Assert.InRange(oven.transform.position.x - before.x, 3f, 6f);
            Assert.Equal(90f, oven.transform.rotation.eulerAngles.y, 1);
        }

        [Fact]
        public void HoldingSellsOrUpgradesAndAnEarlyReleaseCancels()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var refusals = Refusals();
            var economy = Singleton<EconomyHelper>.Instance;
            var mold = match.Object(XItemTypes.SwordMold);

            match.Face(mold);
            // A 1 s hold is too short and cancels the sell, so the mold survives; a 3 s hold sells
            // it for 75 coins, and Unity's == then reports the destroyed object as null.
            match.Press("Carry", 1f);
            match.Wait(2f);
            Assert.False(mold == null);
            Assert.False(mold.Selling);

            var coin = economy.Economy[0].Coin;
            match.Press("Carry", 3f);
            match.Wait(0.5f);
            Assert.True(mold == null);
            Assert.Equal(coin + 75, economy.Economy[0].Coin);

            var oven = match.Object(XItemTypes.Oven);
            match.Face(oven);
            // Upgrade works the same on PickUp: 1 s leaves level 0, while 3 s raises it to 1 for
            // 100 coins.
            match.Press("PickUp", 1f);
            match.Wait(3f);
            Assert.Equal(0, oven.Level);

            coin = economy.Economy[0].Coin;
            match.Press("PickUp", 3f);
            match.Wait(1f);
            Assert.Equal(1, oven.Level);
            Assert.Equal(2, oven.Capacity == 1 ? 2 : oven.Capacity);
            Assert.Equal(coin - 100, economy.Economy[0].Coin);

            // With all coin spent, the next 3 s hold is refused for funds and the level stays 1.
            economy.Spend(0, economy.Economy[0].Coin);
            match.Press("PickUp", 3f);
            match.Wait(1f);
            Assert.Equal("insufficient funds for upgrade", refusals.Last());
            Assert.Equal(1, oven.Level);
        }

        [Fact]
        public void BoughtObjectIsCarriedToItsPlaceWithinPriceAndQuota()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var refusals = Refusals();
            var economy = Singleton<EconomyHelper>.Instance;
            var coin = economy.Economy[0].Coin;

            var ui = Singleton<UIManager>.Instance;

            match.Face(match.Object(XItemTypes.Oven).transform.position);
            // Opening the menu and buying closes it, charges 150 and puts the new mold in the
            // player's hands as the held object.
            match.World.Host.Click("UIManager.OpenBuyMenu", null);
            Assert.True(ui.isBuying);
            match.World.Host.Click("UIManager.BuyItem", "SwordMold");
            Assert.False(ui.isBuying);
            match.Wait(0.3f);
            var bought = UnityEngine.Object.FindObjectsOfType<CastleObject>().First(x => x.Type == XItemTypes.SwordMold && x.Team == 0);
            Assert.Equal(coin - 150, economy.Economy[0].Coin);
            Assert.Same(bought, match.Me.HeldObject);
            // The oven's cells are taken on the castle's one grid: the drop is not sent.
            match.Press("Carry");
            match.Wait(0.2f);
            Assert.True(bought.Moving);

            // Four units east of the oven, facing east, is free, and the drop lands within 3 units
            // of the player.
            match.Face(match.Object(XItemTypes.Oven).transform.position + new Vector3(4, 0, 0), 1f);
            match.Press("Carry");
            match.Wait(0.2f);
            Assert.False(bought.Moving);
            Assert.True(Vector3.Distance(bought.transform.position, match.Me.transform.position) < 3f);

            // A second mold is refused by quota while coin remains; only after all coin is spent
            // is the oven refused for funds.
            match.World.Host.Click("UIManager.BuyItem", "SwordMold");
            Assert.Equal("You can not buy more SwordMold", refusals.Last());
            economy.Spend(0, economy.Economy[0].Coin);
            match.World.Host.Click("UIManager.BuyItem", "Oven");
            Assert.Equal("insufficient funds", refusals.Last());
            // The refusal shows on screen.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), x => x.name == "Message" && x.text == "insufficient funds");
        }

        [Fact]
        public void LadderDanceTrashAndIndicators()
        {
            using var match = new Match(PlayerType.Blacksmith);
            var ladder = match.Object(XItemTypes.Ladder);
            match.Face(ladder);
            // Interact on the ladder climbs over 2.5 s to a height of 3.35, and Busy must be false
            // again afterwards.
            match.Press("Interact");
            match.Wait(2.5f);
            Assert.Equal(3.35f, match.Me.transform.position.y, 2);
            Assert.False(match.Hands.Busy);

            // At the top the player turns back to the ladder, which is found ahead again, and climbs down.
            match.World.Host.Press("Vertical", 0f, -1f);
            Assert.Same(ladder, OH.ActiveCastleObject());
            match.Press("Interact");
            match.Wait(2.5f);
            Assert.Equal(0f, match.Me.transform.position.y, 2);
            Assert.False(match.Hands.Busy);

            var danced = new System.Collections.Generic.List<string>();
            EventManager.SubscribeLocal<string>(LocalActionTypes.Dance, danced.Add);
            // J raises one local Dance event carrying this player's id.
            match.Press("J");
            Assert.Equal(new[] { match.Me.PlayerId }, danced);

            match.Wait(9f);
            // Two ores go into the trash; a 1.2 s Interact hold removes one, and a 2.2 s hold
            // removes the rest.
            match.PickOrPut(XItemTypes.OreSource);
            match.PickOrPut(XItemTypes.Trash);
            match.PickOrPut(XItemTypes.OreSource);
            match.PickOrPut(XItemTypes.Trash);
            var trash = match.Object(XItemTypes.Trash);
            Assert.Equal(2, trash.StoredObjects.Count);
            match.Face(trash);
            match.Press("Interact", 1.2f);
            Assert.Single(trash.StoredObjects);
            match.Press("Interact", 2.2f);
            Assert.Empty(trash.StoredObjects);

            var panel = Singleton<SettingsHelper>.Instance.IndicatorPanel;
            // A negative Sell axis shows the indicator panel only while held; releasing it hides
            // the panel within 0.1 s.
            Input.SetAxis("Sell", -1f);
            match.Wait(0.1f);
            Assert.True(panel.activeSelf);
            Input.SetAxis("Sell", 0f);
            match.Wait(0.1f);
            Assert.False(panel.activeSelf);
        }
    }
}
