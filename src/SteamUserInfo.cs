/// <summary>
/// The SteamUserInfo reply: the Steam account's parameters, of which the currency is read.
/// </summary>
public class SteamUserInfo
{
    public SteamUserInfoResponse response;

    public class SteamUserInfoResponse
    {
        public SteamUserInfoParams @params;
    }

    public class SteamUserInfoParams
    {
        public string currency;
    }
}
