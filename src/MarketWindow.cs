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

    public override void OnEnable()
    {
        base.OnEnable();
        _marketPanel?.Display();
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
