/// <summary>
/// One entry of the shop list from the backend (an emerald pack); field names are server keys.
/// </summary>
public class ShopData
{
    public int ID;
    public string TITLE;
    public float PRICE;
}
