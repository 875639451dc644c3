/*
 * Keeps a registry of lobby rooms keyed by TeamId and mirrors every add, replace and remove into
 * LobbyNetworkManager.Instance.TestLobbyRooms, so the dictionary and that list hold the same room
 * objects. Team-level operations (room codes, leader choice, player membership, readiness) look
 * the room up by TeamId and do nothing, or return null, 0 or false, when the team is unknown.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LobbyRoomHelper
{

    public static ConcurrentDictionary<string, LobbyRoom> Rooms = new ConcurrentDictionary<string, LobbyRoom>();

    /// <summary>
    /// Runs on the first use of this class, so LobbyNetworkManager.Instance must already exist by
    /// then; the list starts empty to match the empty Rooms.
    /// </summary>
    static LobbyRoomHelper()
    {
        LobbyNetworkManager.Instance.TestLobbyRooms = new List<LobbyRoom>();
    }

    public static void AddOrUpdate(LobbyRoom room)
    {
        // Replacing an existing TeamId replaces the room object in TestLobbyRooms too.
        if (!Rooms.ContainsKey(room.TeamId))
        {
            Rooms.TryAdd(room.TeamId, room);
            LobbyNetworkManager.Instance.TestLobbyRooms.Add(room);
        }
        else
        {
            // The stored object for this TeamId is taken out before the new one is added, so the
            // list never holds two rooms for one team.
            LobbyNetworkManager.Instance.TestLobbyRooms.Remove(Rooms[room.TeamId]);
            LobbyNetworkManager.Instance.TestLobbyRooms.Add(room);
            Rooms[room.TeamId] =  room;
        }
    }

    public static void Remove(LobbyRoom room)
    {
        if (Rooms.ContainsKey(room.TeamId))
        {
            Rooms.TryRemove(room.TeamId, out _);
            LobbyNetworkManager.Instance.TestLobbyRooms.Remove(room);
        }
    }

    public static void Remove(string teamId)
    {
        if (Rooms.ContainsKey(teamId))
        {
            var room = Rooms[teamId];
            LobbyNetworkManager.Instance.TestLobbyRooms.Remove(room);
            Rooms.TryRemove(teamId, out _);
        }
    }

    public static LobbyRoom Get(string teamId)
    {
        return Rooms.ContainsKey(teamId) ? Rooms[teamId] :  null;
    }

    public static List<LobbyRoom> GetRoomsByCode(int code)
    {
        return Rooms.Values.Where(x => x.RoomCode == code).ToList();
    }

    public static void SetCode(string teamId, int code)
    {
        if (Rooms.ContainsKey(teamId))
        {
            Rooms[teamId].RoomCode = code;
        }
    }

    public static int CreateCode(string teamId)
    {
        if (Rooms.ContainsKey(teamId))
        {
            // Unity's integer Random.Range excludes its upper bound, so codes run from 100000 to
            // 999998 and always have six digits; 0, returned below for an unknown team, can never
            // be a generated code.
            Rooms[teamId].RoomCode = Random.Range(100000, 999999);
            return Rooms[teamId].RoomCode;
        }

        return 0;
    }

    public static void SetTeamLead(LobbyRoom room)
    {
        // Every flag is cleared first, so exactly one player, the first in PlayerList, ends up
        // leader; an empty list leaves no leader at all.
        foreach (var player in room.PlayerList) player.NetworkIsLeader = false;
        var lobbyPlayer = room.PlayerList.FirstOrDefault();
        if (lobbyPlayer != null)
            lobbyPlayer.NetworkIsLeader = true;
    }

    public static LobbyRoom CreateAndAdd(int serverId, string teamId, List<LobbyPlayer> players)
    {
        LobbyRoom room = new LobbyRoom()
        {
            ServerId = serverId,
            TeamId = teamId,
            PlayerList = players
        };
        AddOrUpdate(room);
        return room;
    }

    public static void AddPlayerToTeam(LobbyPlayer player)
    {
        if (Rooms.ContainsKey(player.TeamId))
        {
            // The room object is the same one held in TestLobbyRooms, so adding to its PlayerList
            // needs no separate update of the mirror list.
            Rooms[player.TeamId].PlayerList.Add(player);
        }
    }

    public static void RemovePlayerFromTeam(LobbyPlayer player)
    {
        if (Rooms.ContainsKey(player.TeamId))
        {
            Rooms[player.TeamId].PlayerList.Remove(player);
        }
    }

    public static bool RoomIsReady(string teamId)
    {
        return Rooms.ContainsKey(teamId) && Rooms[teamId].RoomIsReady();
    }
}
