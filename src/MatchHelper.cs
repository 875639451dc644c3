/*
 * Runs the server side of matchmaking: FindMatch checks that the team's lobby room is ready, marks
 * it as searching, and either builds a bot match for PVE and Tutorial or hands PVP searches to
 * LobbyPlayer.LookForPVP. A bot match registers a GameRoom under a fresh GUID and sends a
 * GameCreate request; the GameCreate response fills that room with server details and starts the
 * server through WebApi. The executed and status-check responses then run a coroutine on the
 * GameRoom until the server reports OPENED, when each player in that game is told the game was
 * found and both rooms are dropped.
 */
using Mirror;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MatchHelper : Singleton<MatchHelper>
{
    private int _readyCount = 1;

    public override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        EventManager.Subscribe<CreateGameResponse>(ActionTypes.GameCreate, OnGameCreate);
        EventManager.Subscribe<ExecuteServerResponse>(ActionTypes.GameServerExecuted, OnGameServerExecuted);
        EventManager.Subscribe<ExecuteServerResponse>(ActionTypes.GameServerStatusCheck, OnGameServerStatusRecieved);
    }

    public void FindMatch(LobbyPlayer player, string teamId, GameTypes type, int difficulty)
    {
        // An unknown or unready team is ignored without any reply to the player.
        if (LobbyRoomHelper.RoomIsReady(teamId))
        {
            LookOpponent(player, teamId, type, difficulty);
        }
    }

    private void OnGameServerStatusRecieved(ExecuteServerResponse o)
    {
        // WAITING starts CheckServerRoutine again and stores the new coroutine on the room;
        // statuses other than WAITING and OPENED are ignored.
        if(o.STATUS == "WAITING")
        {
            Debug.Log("WAITING");
            Debug.Log(o);
            Debug.Log(o.GAME_GUID);
            var room = GameRoomHelper.Instance.Get(o.GAME_GUID);
            Debug.Log(room);
            room.Routine = StartCoroutine(room.CheckServerRoutine());
        }
        else if(o.STATUS == "OPENED")
        {
            var room = GameRoomHelper.Instance.Get(o.GAME_GUID);
            // Players are picked by the game id set through NetworkGameId in OnGameCreate; each
            // one's lobby room is removed before its client receives the room's CreateResponse.
            foreach (var player in FindObjectsOfType<LobbyPlayer>().Where(x=> x.GameId == o.GAME_ID))
            {
                LobbyRoomHelper.Remove(player.TeamId);
                player.ActivateGameFound(player.GetComponent<NetworkIdentity>().connectionToClient, room.CreateResponse());
            }
            GameRoomHelper.Instance.Remove(room);
        }
    }

    private void OnGameServerExecuted(ExecuteServerResponse o)
    {
        var gameGuid = o.GAME_GUID;
        var room = GameRoomHelper.Instance.Get(gameGuid);
        room.Routine = StartCoroutine(room.CheckServerRoutine());
    }

    public void OnGameCreate(CreateGameResponse response)
    {
        // PLAYERS arrives as a JSON list; its SteamIds, as strings, select which LobbyPlayers
        // belong to this game.
        var players = JsonConvert.DeserializeObject<List<PlayerTeamData>>(response.PLAYERS);
        var ids = new List<string>();
        foreach (var playerData in players)
        {
            ids.Add(playerData.SteamId.ToString());
        }

        var gameRoom = GameRoomHelper.Instance.Get(response.GAME_GUID);
        if (gameRoom != null)
        {
            gameRoom.GameId = response.GAME_ID;
            gameRoom.GameGuid = response.GAME_GUID;
            gameRoom.ServerAddress = response.SERVER_ADDRESS;
            gameRoom.Port = response.SERVER_PORT;
            gameRoom.ServerId = response.SERVER_ID;

            WebApi.Instance.ExecUrl = response.API_URL;
        }

        foreach (var player in FindObjectsOfType<LobbyPlayer>().Where(x => ids.Contains(x.SteamId)))
        {
            player.NetworkGameId = gameRoom.GameId;
        }

        WebApi.Instance.ExecuteServer(response.GAME_ID);
    }

    private void LookOpponent(LobbyPlayer player, string teamId, GameTypes type, int difficulty)
    {
        var team = LobbyRoomHelper.Get(teamId);
        team.GameType = type;
        // GameType is written before this guard, so a repeated request still updates it; a team
        // already searching or playing gets nothing else, which stops duplicate searches.
        if (team.Status == RoomStatus.LOOKING_FOR_GAME || team.Status == RoomStatus.PLAYING)
            return;

        team.Status = RoomStatus.LOOKING_FOR_GAME;

        if (type == GameTypes.PVE || type == GameTypes.Tutorial)
        {
            SetCpuGame(player, team, type, difficulty);
        }
        else
        {
            player.LookForPVP(teamId, type, difficulty);
        }
    }

    public void SetCpuGame(LobbyPlayer player, LobbyRoom team, GameTypes type, int difficulty)
    {
        // The GUID keys the GameRoom and is set on every human player, so later responses carrying
        // GAME_GUID find this room.
        string uniqueGameName = Guid.NewGuid().ToString();
        var teams = new List<string> { team.TeamId };
        var rooms = new List<string> { "1" };
        var playerData = new List<PlayerTeamData>();

        foreach (var lobbyPlayer in team.PlayerList)
        {
            var data = new PlayerTeamData
            {
                SteamId = lobbyPlayer.SteamId,
                Team = Teams.PLAYER,
                Role = lobbyPlayer.Type,
                NickName = lobbyPlayer.PlayerName,
                Runes = lobbyPlayer.Runes.Select(x => x.ID).ToList()
            };
            playerData.Add(data);

            lobbyPlayer.NetworkGameGuid = uniqueGameName;
        }

        //Генерация фейк имен для ботов
        var names = Singleton<FakeNameHelper>.Instance.GetNames(team.PlayerList.Count,difficulty>-1);

        var botTypes = new List<PlayerType>
        {
            PlayerType.Commander,
            PlayerType.Armorer,
            PlayerType.Engineer,
            PlayerType.Blacksmith
        };

        var index = -1;
        foreach (var fakeName in names)
        {
            // Bot roles follow botTypes in order, so with two names the bots become Commander and
            // Armorer; all bots go to TeamEnum.Team2 with SteamId "0" and no runes.
            index++;
            var fakePlayer = new PlayerTeamData
            {
                SteamId = "0",
                Team = TeamEnum.Team2,
                Role = botTypes[index],
                NickName = fakeName,
                Runes = new List<int>()
            };

            playerData.Add(fakePlayer);
        }
        #region CODE

        var scriptJsonData = new Dictionary<string, object>
        {
            {"TEAMS", JsonConvert.SerializeObject(teams)},
            {"ROOMS", JsonConvert.SerializeObject(rooms)},
            {"PLAYERS", JsonConvert.SerializeObject(playerData)},
            {"DIFFICULTY", difficulty},
            {"GAME_TYPE", type.ToString()},
            {"STEAM_ID", player.SteamId}
        };

        // Status becomes PLAYING before the request is sent, so LookOpponent turns away further
        // searches for this team from here on.
        team.Status = RoomStatus.PLAYING;

        var gameRoom = new GameRoom();
        gameRoom.Teams.Add(team);
        gameRoom.GameGuid = uniqueGameName;
        scriptJsonData.Add("GAME_GUID", gameRoom.GameGuid);
        // The room is registered before the request, since OnGameCreate looks it up by the
        // response's GAME_GUID.
        GameRoomHelper.Instance.AddOrUpdate(gameRoom);

        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GameCreate, scriptJsonData,true));

        if (team != null)
        {
            foreach (var item in team.PlayerList)
            {
                // Each human player's own client is told that a match search for this type is
                // under way.
                item.ActivateShowMatchFind(item.connectionToClient, type);
            }
        }
        #endregion
    }
}
