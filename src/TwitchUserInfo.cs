using System.Collections.Generic;

/// <summary>
/// Twitch's /users reply for the signed-in token: the user's id and login name.
/// </summary>
[System.Serializable]
public class TwitchUserInfo
{
    public List<TwitchUser> data;

    [System.Serializable]
    public class TwitchUser
    {
        public string id;
        public string login;
    }
}
