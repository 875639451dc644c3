using System;

/// <summary>
/// A costume product of the market as the web API lists it; field names are the server's keys.
/// BOUGHT is 1 when the player owns it, IMAGE_KEY names its icon.
/// </summary>
[Serializable]
public class GameProduct
{
    public int ID;
    public string TITLE;
    public float PRICE;
    public int BOUGHT;
    public string IMAGE_KEY;
}
