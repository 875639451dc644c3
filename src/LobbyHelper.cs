/*
 * Server-side lobby bookkeeping that turns a client's `LobbyPlayerData` into a spawned player with
 * a team, role and seat. It keeps the lobby's players keyed by session id, and frees seats and
 * notifies teammates when a player leaves. `SetPlayerData` runs first; the network manager then
 * fires `LobbyClientConnected`, which reaches `AddPlayer` through the subscriptions made in
 * `Start`. Team and seat state lives in `LobbyRoomHelper`, and join or leave news goes out through
 * `LobbyMerger`.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class LobbyHelper : Singleton<LobbyHelper>
{
    [SerializeField] public Lobby Lobby;


    /// <summary>
    /// Replaces any serialized `Lobby` with a fresh one, so `AddPlayer`, `RemovePlayer` and
    /// `GetPlayer` rely on `Start` having run; events fired before the subscriptions exist do not
    /// reach this object.
    /// </summary>
    void Start()
    {
        Lobby = new Lobby();
        EventManager.SubscribeLocal<LobbyPlayer>(LocalActionTypes.LobbyClientConnected, AddPlayer);
        EventManager.SubscribeLocal<LobbyPlayer>(LocalActionTypes.LobbyClientDisconnected, RemovePlayer);
    }

    /// <summary>
    /// Inserts or overwrites by `SessionId`, so a second join with the same session replaces the
    /// earlier entry. `LobbyMerger` is then told of the join and relays it to a paired team, if one
    /// exists.
    /// </summary>
    public void AddPlayer(LobbyPlayer player)
    {
        if (Lobby.Players.ContainsKey(player.SessionId))
        {
            Lobby.Players[player.SessionId] = player;
        }
        else
        {
            Lobby.Players.TryAdd(player.SessionId, player);
        }

        Singleton<LobbyMerger>.Instance.UpdateLobby(LobbyActionType.Join, player);
    }

    /// <summary>
    /// Does nothing for unknown session ids. The merger is notified before any team record is
    /// removed, so it can still find the paired team through `player.TeamId`.
    /// </summary>
    public void RemovePlayer(LobbyPlayer player)
    {
        if (Lobby.Players.ContainsKey(player.SessionId))
        {
            Singleton<LobbyMerger>.Instance.UpdateLobby(LobbyActionType.Disconnect, player);
            Lobby.Players.TryRemove(player.SessionId, out var removedPlayer);

            var team = LobbyRoomHelper.Get(player.TeamId);

            if (team != null)
            {
                var seat = team.Seats.FirstOrDefault(x => x.PlayerId == player.PlayerId);

                // Frees the seat this player held, so a later `SetPlayerData` can take it as the
                // first free seat.
                seat.IsSeating = false;
                seat.PlayerId = null;

                // Runs before `RemovePlayerFromTeam`, so it walks the team list as it was before
                // this player was taken out. Each member is told the leaving seat index over its
                // own connection.
                foreach (var teamPlayer in team.PlayerList)
                {
                    teamPlayer.ActivatePlayerDisconnect(teamPlayer.GetComponent<NetworkIdentity>().connectionToClient,
                        player.Index);
                }

                // Delete Team
                if (team.Seats.Count(x => x.IsSeating == true) == 0)
                {
                    // The team record is dropped once no seat is occupied. The lines after this
                    // still work on the local `team` reference.
                    LobbyRoomHelper.Remove(player.TeamId);
                }

                LobbyRoomHelper.RemovePlayerFromTeam(player);
                Singleton<GameRoomHelper>.Instance.Remove(player.GameGuid);

                // The lead is recomputed after the seat and list changes above.
                LobbyRoomHelper.SetTeamLead(team);
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown session id instead of throwing.
    /// </summary>
    public LobbyPlayer GetPlayer(string sessionId)
    {
        if (Lobby.Players.ContainsKey(sessionId))
        {
            return Lobby.Players[sessionId];
        }
        else
        {
            return null;
        }
    }

    public LobbyPlayer CreatePlayer(NetworkConnectionToClient conn, string teamId)
    {
        // The team id is set before `AddPlayerForConnection`, so the object is spawned for the
        // connection with its team already assigned.
        GameObject player = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Shared/Server/LobbyPlayer"));
        player.GetComponent<NetworkTeam>().teamId = teamId;
        NetworkServer.AddPlayerForConnection(conn, player);
        return player.GetComponent<LobbyPlayer>();
    }

    public void SetPlayerData(NetworkConnectionToClient cnn, LobbyPlayerData data)
    {
        var team = LobbyRoomHelper.Get(data.TeamId);

        // A party whose record is gone (its match opened) while its players are still in the lobby is in a game.
        if (team is { Status: RoomStatus.InGame } || (team is { PlayerList: { Count: > 3 } }) ||
            (team == null && UnityEngine.Object.FindObjectsOfType<LobbyPlayer>().Any(x => x.TeamId == data.TeamId)))
        {
            // Example: a lobby team that already lists four players fails the `Count > 3` test and
            // gets a fresh GUID. The new id is sent to the web API, and the record is looked up
            // again; a fresh id normally has no record yet, so `team` becomes null.
            data.TeamId = Guid.NewGuid().ToString();

            Dictionary<string, object> key = new Dictionary<string, object>();
            key.Add("STEAM_ID", data.SteamId);
            key.Add("TEAM_ID", data.TeamId);
            Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.UpdateTeamId, key, true));
            team = LobbyRoomHelper.Get(data.TeamId);
        }


        LobbyPlayer newPlayer = CreatePlayer(cnn, data.TeamId);

        // The role is the first one with no holder, checked in the order Commander, Engineer,
        // Armorer, Blacksmith. Example: a team with a Commander and an Armorer gives Engineer.
        // When all four roles are held, the player stays `Unsetted`.
        var playerType = PlayerType.Unsetted;

        if (team != null)
        {
            int countCommander = team.PlayerList.Count(x => x.Type == PlayerType.Commander);
            int countEngineer = team.PlayerList.Count(x => x.Type == PlayerType.Engineer);
            int countArmorer = team.PlayerList.Count(x => x.Type == PlayerType.Armorer);
            int countBlacksmith = team.PlayerList.Count(x => x.Type == PlayerType.Blacksmith);

            if (countCommander == 0)
            {
                playerType = PlayerType.Commander;
            }
            else if (countEngineer == 0)
            {
                playerType = PlayerType.Engineer;
            }
            else if (countArmorer == 0)
            {
                playerType = PlayerType.Armorer;
            }
            else if (countBlacksmith == 0)
            {
                playerType = PlayerType.Blacksmith;
            }
        }
        else
        {
            // Without a team record, the player starts a team and so takes Commander.
            playerType = PlayerType.Commander;
        }

        newPlayer.NetworkSteamId = data.SteamId;
        newPlayer.Type = playerType;
        newPlayer.TeamId = data.TeamId;
        newPlayer.SessionId = data.SessionId;
        newPlayer.PlayerName = data.NickName;

        // The new player object is included, since it was created above. A count of 1 therefore
        // means this player is alone in the team id and a room must be created.
        var usersInSameTeam = UnityEngine.Object.FindObjectsOfType<LobbyPlayer>()
            .Where(x => x.TeamId == data.TeamId).ToList();

        if (usersInSameTeam.Count == 1)
        {
            // New Team
            var newTeam = LobbyRoomHelper.CreateAndAdd(1, data.TeamId, usersInSameTeam);

            var seat = newTeam.Seats.FirstOrDefault(x => x.IsSeating == false);

            seat.IsSeating = true;

            newPlayer.NetworkIndex = seat.Id;
            seat.PlayerId = newPlayer.PlayerId;
        }
        else
        {
            // Expects a record for this team id to exist and to have a free seat.
            var seat = LobbyRoomHelper.Get(data.TeamId).Seats.FirstOrDefault(x => x.IsSeating == false);

            seat.IsSeating = true;

            newPlayer.NetworkIndex = seat.Id;
            seat.PlayerId = newPlayer.PlayerId;

            LobbyRoomHelper.AddPlayerToTeam(newPlayer);
        }

        LobbyRoomHelper.SetTeamLead(LobbyRoomHelper.Get(data.TeamId));

        // Each member, the newcomer included, gets `CreateChildPlayer` with its own type, seat
        // index, name and id.
        foreach (var usersInSameTeamMember in usersInSameTeam)
        {
            usersInSameTeamMember.CreateChildPlayer(usersInSameTeamMember.Type, usersInSameTeamMember.Index,
                usersInSameTeamMember.PlayerName, usersInSameTeamMember.PlayerId);
        }
    }
}
