using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills the lobby market: asks the web API for the costume products and shows one CostumeItem per
/// product; a purchase reply updates the player's gems.
/// </summary>
public class CShopHelper : Singleton<CShopHelper>
{
    [SerializeField] private CostumeItem _itemPrefab;
    [SerializeField] private Transform _content;
    [SerializeField] private MarketWindow _marketWindow;

    private readonly List<string> _subscriptions = new List<string>();

    public void Init()
    {
        UnSubscribe();
        _subscriptions.Add(EventManager.Subscribe<List<GameProduct>>(ActionTypes.Products, OnProducts));
        _subscriptions.Add(EventManager.Subscribe<int>(ActionTypes.PurchaseProduct, OnPurchase));

        var parameters = new Dictionary<string, object>();
        parameters.Add("STEAM_ID", Singleton<CPlayerHelper>.Instance.Player.SteamId.ToString());
        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.Products, parameters, false));
    }

    void OnProducts(List<GameProduct> products)
    {
        // The items are built while the market is shown (a costume finds its buy button among its
        // shown children); opening the market asks for the products again.
        if (products == null || _itemPrefab == null || _content == null || !_content.gameObject.activeInHierarchy)
        {
            return;
        }

        // The list is rebuilt from the reply, so an item bought since shows as owned.
        foreach (Transform child in _content)
        {
            Destroy(child.gameObject);
        }

        var currency = Singleton<CPlayerHelper>.Instance.Player.Currency;
        foreach (var product in products)
        {
            var item = Instantiate(_itemPrefab, _content);
            item.SetItem(product, currency);
            item.InspectButton?.onClick.AddListener(() => _marketWindow?.Inspect(item));
        }

        // The panel shows its first costumes again, now that the list is filled.
        _content.GetComponentInParent<MarketPanel>()?.Scroll(0);
    }

    void OnPurchase(int totalEmerald)
    {
        Singleton<CPlayerHelper>.Instance.Player.Gem = totalEmerald;
        EventManager.FireLocal<int>(LocalActionTypes.GemInfo, totalEmerald);
    }

    void UnSubscribe()
    {
        foreach (var guid in _subscriptions)
        {
            EventManager.UnSubscribe(guid);
        }

        _subscriptions.Clear();
    }

    void OnDestroy()
    {
        if (EventManager.Instance != null)
        {
            UnSubscribe();
        }
    }
}
