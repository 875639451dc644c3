/// <summary>
/// Backend reply shapes: a generic envelope with action type, error flag, description and untyped
/// Data, plus login request fields and the login reply. LoginResponse carries some flags as ints,
/// such as PLAYED_TUTORIAL.
/// </summary>
public class Response
{
    public ActionTypes ActionType { get; set; }
    public bool HasError { get; set; }
    public string Description { get; set; }
    public object Data { get; set; }
}
public class LoginData
{
    public ulong STEAM_ID { get; set; }
    public string TEAM_ID { get; set; }
    public string STEAM_NAME { get; set; }
    public string COUNTRY { get; set; }
    public string STEAM_LANGUAGE { get; set; }
    public string GAME_LANGUAGE { get; set; }
}
public class LoginResponse
{
    public string SESSION_ID;
    public string TEAM_ID;
    public string STEAM_ID;
    public string GAME_LANGUAGE;
    public float TOTAL_EMERALD;
    public int WIN_COMPETITIVE_COUNT;
    public int PLAYED_TUTORIAL;
    public int LANGUAGE_VERSION;
    public string TWITCH_CLIENT_ID;
    public string TWITCH_CLIENT_SECRET;
}
