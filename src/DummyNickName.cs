/// <summary>
/// A Twitch viewer's name queued for a team ("!attack"), given to the next dummy of that team.
/// </summary>
public class DummyNickName
{
    public string Guid;
    public int Team;
    public string NickName;
}
