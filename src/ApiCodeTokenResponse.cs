using System;

/// <summary>
/// Twitch OAuth code-for-token reply. Read with JsonUtility, which matches fields by name, so the
/// names are the reply's keys.
/// </summary>
[Serializable]
public class ApiCodeTokenResponse
{
    public string access_token;
    public string refresh_token;
}
