/// <summary>
/// The backend's reply to a product purchase: the player's emerald total afterwards.
/// </summary>
public class PurchaseResult
{
    public float TOTAL_EMERALD;
}
