/*
 * Pairs lobby teams that share a room code and relays player details between them. `MergeLobby`
 * sends each of two paired teams the other's full roster. `UpdateLobby` forwards a single join or
 * disconnect to the other team holding the same code. Room data comes from `LobbyRoomHelper`, and
 * players are sent as `CustomLobbyPlayer` records.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;

public class LobbyMerger : Singleton<LobbyMerger>
{
    public void MergeLobby(int code)
    {
        var rooms = LobbyRoomHelper.GetRoomsByCode(code);

        // Only the first two rooms for the code are used; with fewer than two, nothing is sent.
        if (rooms.Count > 1)
        {
            var roomOne = rooms[0];
            var roomTwo = rooms[1];

            var roomOnePlayers = roomOne.PlayerList;
            var roomTwoPlayers = roomTwo.PlayerList;

            foreach (var roomOnePlayer in roomOne.PlayerList)
            {
                // The roster is rebuilt for every recipient by `TeamPlayersToData`.
                roomOnePlayer.MergeLobby(roomOnePlayer.connectionToClient, TeamPlayersToData(roomTwoPlayers));
            }

            foreach (var roomTwoPlayer in roomTwo.PlayerList)
            {
                roomTwoPlayer.MergeLobby(roomTwoPlayer.connectionToClient, TeamPlayersToData(roomOnePlayers));
            }
        }
    }

    public void UpdateLobby(LobbyActionType actionType, LobbyPlayer player)
    {
        var team = LobbyRoomHelper.Get(player.TeamId);
        var code = 0;

        if (team != null)
        {
            code = team.RoomCode;
        }


        // A missing team or a code of zero leaves `code` at 0, which means the team is unpaired,
        // so nothing is sent.
        if (code > 0)
        {
            // Excluding the player's own `TeamId` finds the partner; only the first match is used.
            var otherTeam =
                LobbyRoomHelper.Rooms.Values.FirstOrDefault(x => x.RoomCode == code && x.TeamId != team.TeamId);

            if (otherTeam != null)
            {
                foreach (var otherTeamPlayer in otherTeam.PlayerList)
                {
                    var data = new CustomLobbyPlayer
                    {
                        PlayerId = player.PlayerId,
                        PlayerName = player.PlayerName,
                        PlayerType = player.Type
                    };

                    otherTeamPlayer.UpdateLobby(otherTeamPlayer.connectionToClient, actionType, data);
                }
            }
        }
    }

    /// <summary>
    /// Copies only id, name and role, in list order.
    /// </summary>
    private List<CustomLobbyPlayer> TeamPlayersToData(List<LobbyPlayer> players)
    {
        List<CustomLobbyPlayer> customLobbyPlayers = new List<CustomLobbyPlayer>();

        foreach (var player in players)
        {
            customLobbyPlayers.Add(new CustomLobbyPlayer
            {
                PlayerId = player.PlayerId,
                PlayerName = player.PlayerName,
                PlayerType = player.Type
            });
        }

        return customLobbyPlayers;
    }
}
