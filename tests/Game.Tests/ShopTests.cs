/*
 * Seeds the backend with a player's gems and owned costumes, signs in, and drives the market
 * window and Steam purchase callbacks. The market test checks titles, prices, paging and the
 * preview inspector; the purchase tests check that gems change only for an authorized order the
 * backend issued and that has not been used already. Gems are checked on both the client's player
 * and the backend's record.
 */
using System.Linq;
using Backend;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The costume market and the gem purchases, which stay behind their payment.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// The seed uses the same Steam id the client signs in with, so the backend finds this
        /// player.
        /// </summary>
        private static string SteamId => SteamUser.GetSteamID().m_SteamID.ToString();

        private static World SignInWithGems(float gems, params int[] owned)
        {
            return LobbyTests.SignIntoLobby(backend =>
            {
                // Gems, owned product ids and PlayedTutorial = 1 are set before sign-in, so the
                // lobby starts from them.
                var player = new BackendPlayer { SteamId = SteamId, PlayedTutorial = 1, Gems = gems };
                player.Owned.AddRange(owned);
                backend.Players.Add(SteamId, player);
            });
        }

        [Fact]
        public void MarketShowsTheBackendsCostumesOwnedOnesAndPagesThroughPreviews()
        {
            using var world = SignInWithGems(0, 2);
            world.Host.Click("LobbyUIManager.OnDisplayMarketWindow", null);
            world.Host.Wait(0.5f);

            var items = Object.FindObjectOfType<MarketPanel>().GetComponentsInChildren<CostumeItem>(true);
            Assert.Equal(world.Host.Backend.Products.Select(x => x.Title), items.Select(x => x.NameText.text));
            // An owned costume shows OWNED in place of its price.
            Assert.Equal(new[] { "150", "OWNED", "200" }, items.Take(3).Select(x => x.transform.Find("Price").GetComponent<TMPro.TextMeshProUGUI>().text));
            // With 0 gems, no buy button is interactable, owned or not.
            Assert.All(items, x => Assert.False(x.transform.Find("BuyButton").GetComponent<UnityEngine.UI.Button>().interactable));

            // Three shown at a time; the arrows scroll by one.
            world.Host.Click("LobbyUIManager.OnNextCostume", null);
            // Four items, three shown: one Next hides the first and shows the fourth.
            Assert.Equal(new[] { false, true, true, true }, items.Select(x => x.gameObject.activeSelf));

            world.Host.Click("LobbyUIManager.OnPreviousCostume", null);
            world.Host.Click("Pointer.Click", "InspectButton");
            var inspector = Object.FindObjectOfType<CostumeInspectorWindow>();
            Assert.Equal(3, inspector._inspectionItems.Count);
            world.Host.Click("CostumeInspectorWindow.NextImage", null);
            world.Host.Click("CostumeInspectorWindow.NextImage", null);
            world.Host.Click("CostumeInspectorWindow.NextImage", null);
            // Three Nexts from image 0 stop at the last of three, index 2, rather than wrapping.
            Assert.Equal(2, inspector.displayedImageIndex);
            Assert.Equal(new[] { false, false, true }, inspector._inspectionItems.Select(x => x.activeSelf));
        }

        [Fact]
        public void CostumePurchaseIsAnsweredUnpaidAndTheGemsStay()
        {
            using var world = SignInWithGems(1000);
            world.Host.Click("LobbyUIManager.OnDisplayMarketWindow", null);
            world.Host.Wait(0.5f);

            world.Host.Click("CostumeItem.OnBuyClick", null);
            world.Host.Wait(0.5f);

            // The buy is answered unpaid: the 1000 gems stay on client and backend and nothing
            // becomes owned.
            Assert.Equal(1000f, CPlayerHelper.Instance.Player.Gem);
            Assert.Equal(1000f, world.Host.Backend.Players[SteamId].Gems);
            Assert.Empty(world.Host.Backend.Players[SteamId].Owned);
        }

        [Fact]
        public void OnlyAnAuthorizedOrderTheBackendIssuedAddsGems()
        {
            using var world = SignInWithGems(100);
            world.Host.Backend.Orders.Add(77, new BackendOrder { OrderId = 77, SteamId = SteamId, Gems = 500 });
            world.Host.Backend.Orders.Add(78, new BackendOrder { OrderId = 78, SteamId = SteamId, Gems = 500 });
            var closed = -1;
            // closed takes the int sent with BuyScreenClosed: 0 after the decline, 1 after the
            // completed purchase.
            EventManager.SubscribeLocal<int>(LocalActionTypes.BuyScreenClosed, x => closed = x);

            // Declined in Steam: nothing is completed.
            SteamStandIn.Raise(new MicroTxnAuthorizationResponse_t { m_ulOrderID = 78, m_bAuthorized = 0 });
            world.Host.Wait(0.5f);
            Assert.Equal(0, closed);
            Assert.False(world.Host.Backend.Orders[78].Completed);

            // Order 77 is issued and authorized: 100 + 500 = 600 gems.
            SteamStandIn.Raise(new MicroTxnAuthorizationResponse_t { m_ulOrderID = 77, m_bAuthorized = 1 });
            world.Host.Wait(0.5f);
            Assert.Equal(1, closed);
            Assert.Equal(600f, CPlayerHelper.Instance.Player.Gem);

            // The same order again, and an order the backend never issued: not OK, the gems stay.
            SteamStandIn.Raise(new MicroTxnAuthorizationResponse_t { m_ulOrderID = 77, m_bAuthorized = 1 });
            SteamStandIn.Raise(new MicroTxnAuthorizationResponse_t { m_ulOrderID = 99, m_bAuthorized = 1 });
            world.Host.Wait(0.5f);
            Assert.Equal(600f, CPlayerHelper.Instance.Player.Gem);
            Assert.Equal(600f, world.Host.Backend.Players[SteamId].Gems);
        }
    }
}
