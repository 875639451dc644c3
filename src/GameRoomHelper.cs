using Mirror;
using System.Collections.Concurrent;
using System.Collections.Generic;

/// <summary>
/// Keeps Rooms, keyed by GameGuid, in step with LobbyNetworkManager.TestGameRooms.
/// </summary>
public class GameRoomHelper : Singleton<GameRoomHelper>
{
    public ConcurrentDictionary<string, GameRoom> Rooms = new ConcurrentDictionary<string, GameRoom>();

    public void AddOrUpdate(GameRoom room)
    {
        // Only a new guid is added to TestGameRooms. An update replaces the dictionary entry only,
        // so TestGameRooms keeps the first object added for that guid.
        if (!Rooms.ContainsKey(room.GameGuid))
        {
            Rooms.TryAdd(room.GameGuid, room);
            LobbyNetworkManager.Instance.TestGameRooms.Add(room);
        }
        else
        {
            Rooms[room.GameGuid] = room;
        }
    }

    public void Remove(GameRoom room)
    {
        if (Rooms.ContainsKey(room.GameGuid))
        {
            Rooms.TryRemove(room.GameGuid, out _);
            LobbyNetworkManager.Instance.TestGameRooms.Remove(room);
        }
    }

    public void Remove(string gameGuid)
    {
        if (Rooms.ContainsKey(gameGuid))
        {
            // The room object is looked up first, so this removes the instance Rooms holds rather
            // than an equal copy.
            var room = Get(gameGuid);
            LobbyNetworkManager.Instance.TestGameRooms.Remove(room);
            Rooms.TryRemove(gameGuid, out _);
        }
    }

    /// <summary>
    /// Returns null for an unknown guid.
    /// </summary>
    public GameRoom Get(string guid)
    {
        if (Rooms.ContainsKey(guid))
        {
            return Rooms[guid];
        }

        return null;
    }
}
