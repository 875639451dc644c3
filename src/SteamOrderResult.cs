/// <summary>
/// The backend's reply to a completed Steam micro-transaction: the result and the player's new
/// emerald total.
/// </summary>
public class SteamOrderResult
{
    public SteamOrderResponse response;

    public class SteamOrderResponse
    {
        public string result;
        public int totalEmerald;
    }
}
