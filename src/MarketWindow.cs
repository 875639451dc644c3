using UnityEngine;

/// <summary>
/// The costume shop window: a costume list (the market panel), the Home and buy-FFC buttons,
/// and arrows that scroll through the costumes.
/// </summary>
public class MarketWindow : UIWindow
{
    public UISelectable HomeButton;
    public UISelectable BuyFFCButton;

    [SerializeField] private MarketPanel _marketPanel;
    [SerializeField] private CostumeInspectorWindow _inspector;

    /// <summary>
    /// Opening the market shows the costume list and asks for the products again, so the list shows
    /// what the player owns now.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        _marketPanel?.Display();
        Singleton<CShopHelper>.Instance?.Init();
    }

    /// <summary>
    /// A costume's inspect button: the viewer opens with that costume's previews, and while it is open
    /// the Home and buy-FFC buttons belong to it (it gives them back when it closes).
    /// </summary>
    public void Inspect(CostumeItem item)
    {
        OnClick();
        _inspector.Hide();
        _inspector.Display();
        _inspector.SetData(item._inspectImages);
        HomeButton.Window = _inspector;
        BuyFFCButton.Window = _inspector;
    }

    /// <summary>
    /// Leaves the market: the costume list and the window close and the main menu comes back.
    /// </summary>
    public void HideMarketPanel()
    {
        _marketPanel?.Hide();
        Hide();
        Singleton<LobbyUIManager>.Instance?.ShowMainMenu();
    }

    public void GetNextCostume()
    {
        OnClick();
        _marketPanel?.Scroll(1);
    }

    public void GetPreviousCostume()
    {
        OnClick();
        _marketPanel?.Scroll(-1);
    }
}
