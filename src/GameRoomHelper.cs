/*
 * Keeps GameRooms keyed by GameGuid and copies each add, replace and removal into
 * LobbyNetworkManager's TestGameRooms list, so a room added here also appears in that list.
 */
using Mirror;
using System.Collections.Concurrent;
using System.Collections.Generic;

public class GameRoomHelper : Singleton<GameRoomHelper>
{
    public ConcurrentDictionary<string, GameRoom> Rooms = new ConcurrentDictionary<string, GameRoom>();

    public void AddOrUpdate(GameRoom room)
    {
        // An update replaces the object in both Rooms and TestGameRooms.
        if (!Rooms.ContainsKey(room.GameGuid))
        {
            Rooms.TryAdd(room.GameGuid, room);
            LobbyNetworkManager.Instance.TestGameRooms.Add(room);
        }
        else
        {
            // The instance stored under the guid is removed before Rooms is overwritten, so the
            // old room object leaves TestGameRooms and the new one takes its place.
            LobbyNetworkManager.Instance.TestGameRooms.Remove(Rooms[room.GameGuid]);
            LobbyNetworkManager.Instance.TestGameRooms.Add(room);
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
            // The stored instance is fetched first because TestGameRooms must lose the object it
            // actually holds before the key leaves Rooms.
            var room = Get(gameGuid);
            LobbyNetworkManager.Instance.TestGameRooms.Remove(room);
            Rooms.TryRemove(gameGuid, out _);
        }
    }

    public GameRoom Get(string guid)
    {
        if (Rooms.ContainsKey(guid))
        {
            return Rooms[guid];
        }

        // An unknown guid gives null rather than throwing.
        return null;
    }
}
