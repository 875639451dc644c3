using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A lobby party on the lobby server: its players, the four seats (UI slots) they sit in, the
/// private room code and the matchmaking status.
/// </summary>
[System.Serializable]
public class LobbyRoom
{
    /// <summary>
    /// A party holds at most four players, one per seat.
    /// </summary>
    private const int SeatCount = 4;

    public string TeamId;
    public int ServerId;
    public int RoomCode;
    public RoomStatus Status = RoomStatus.WAITING;
    public GameTypes GameType;
    public List<LobbyPlayer> PlayerList = new List<LobbyPlayer>();
    public List<Seat> Seats = new List<Seat>();

    public LobbyRoom()
    {
        for (int i = 0; i < SeatCount; i++)
        {
            Seats.Add(new Seat { Id = i });
        }
    }

    /// <summary>
    /// Ready once the party has players and every one of them reports ready.
    /// </summary>
    public bool RoomIsReady()
    {
        return PlayerList.Count > 0 && PlayerList.All(x => x != null && x.IsReady);
    }

    /// <summary>
    /// One slot of the party; Id is the slot index the player's lobby object is placed at.
    /// </summary>
    [System.Serializable]
    public class Seat
    {
        public int Id;
        public bool IsSeating;
        public string PlayerId;
    }
}
