/// <summary>
/// Twitch's reply to a token refresh; only the new access token is used.
/// </summary>
[System.Serializable]
public class RefreshTokenResult
{
    public string access_token;
}
