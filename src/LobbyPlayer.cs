/*
 * Keeps one player's place in a networked lobby and runs both sides of it. Clients call the
 * [Command] methods to change character type, readiness, runes, room codes and game mode. The
 * server answers through ClientRpc and TargetRpc methods, which mostly raise local EventManager
 * events for the UI. Synced fields carry identity, team, readiness and leader state to every
 * client, and the leader hook switches the kick and private-game controls. On the server,
 * LookForPVP starts a timed loop that scans LobbyRoomHelper rooms for an opponent: on a match it
 * marks both rooms as playing, registers a GameRoom, sends a GameCreate request and tells every
 * player, and if no match comes in time it falls back to a CPU game.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LobbyPlayer : NetworkBehaviour
{
    #region SyncVariables
    [SyncVar]
    public int Index;
    public int NetworkIndex { get => Index; set => Index = value; }

    [SyncVar]
    public string PlayerId;
    public string NetworkPlayerId { get => PlayerId; set => PlayerId = value; }

    [SyncVar]
    public PlayerType Type;
    public PlayerType NetworkType { get => Type; set => Type = value; }

    [SyncVar]
    public string SteamId;
    public string NetworkSteamId { get => SteamId; set => SteamId = value; }

    [SyncVar]
    public string TeamId;

    [SyncVar]
    public bool IsReady;
    public bool NetworkIsReady { get => IsReady; set => IsReady = value; }

    [SyncVar]
    public string PlayerName;

    [SyncVar]
    public int GameId;
    public int NetworkGameId { get => GameId; set => GameId = value; }

    [SyncVar]
    public string GameGuid;
    public string NetworkGameGuid { get => GameGuid; set => GameGuid = value; }

    #endregion

    [SyncVar(hook = nameof(HandleLeader))] public bool IsLeader;
    /// <summary>
    /// Unlike the plain wrappers above, this setter calls HandleLeader itself when the value really
    /// changes, so an assignment through it runs the same UI update the SyncVar hook runs.
    /// Assigning the value it already holds does nothing.
    /// </summary>
    public bool NetworkIsLeader { get => IsLeader; set { var old = IsLeader; IsLeader = value; if (old != value) HandleLeader(old, value); } }

    public string SessionId;
    /// <summary>
    /// Filled on the server by SetRunes with zero to two entries and read when a match is built,
    /// where only each rune's ID is sent. It is not a SyncVar, so clients do not see server-side
    /// changes to it.
    /// </summary>
    public List<RuneData> Runes;

    /// <summary>
    /// Number of two-second search ticks before LookForPVPRoutine stops waiting for a human
    /// opponent. With the default 15, the CPU fallback fires on the 15th tick, about 28 seconds
    /// after the search starts, because the first tick runs immediately.
    /// </summary>
    public int RepeatCount = 15;
    /// <summary>
    /// Search parameters stored by LookForPVP and read on every tick of LookForPVPRoutine, because
    /// InvokeRepeating cannot pass arguments.
    /// </summary>
    private string _activateTeamId;
    private GameTypes _activeGameType;
    private int _activedifficulty;

    private void Awake()
    {
        // Every instance gets a fresh random id on creation. RequestKick and CreateChildPlayer
        // match players against this id, and SetGameMode uses it to leave out the caller.
        NetworkPlayerId = System.Guid.NewGuid().ToString();
    }

    void HandleLeader(bool _, bool n)
    {
        // Only the new value is used. All the panel and button updates run before the coroutine's
        // single yield, so they take effect as soon as it is started.
        StartCoroutine(LeaderRoutine(n));
    }

    private System.Collections.IEnumerator LeaderRoutine(bool n)
    {
        // The panel whose Index equals this player's slot index shows the leader mark, so this
        // part runs on every client for every player object.
        var playerNickNamePanel = FindObjectsOfType<PlayerNickNamePanel>()
            .FirstOrDefault(x => x.Index == Index);
        if (playerNickNamePanel != null)
            playerNickNamePanel.SetLeader(n);
        var allPlayerNickNamePanel = FindObjectsOfType<PlayerNickNamePanel>().ToList();
        // Kick buttons and the private-game button change only for the local player's own object.
        // A new leader gets kick buttons on every panel except its own, and a demoted leader loses
        // all of them.
        if (isLocalPlayer && n)
        {
            foreach (var panel in allPlayerNickNamePanel)
            {
                if (panel.Index != Index)
                    panel.ActivateKick();
            }

            var button = Singleton<LobbyScene>.Instance.PrivateGameButton;
            button.interactable = true;
            // Must be able to use keyboard too
            if (button.TryGetComponent(out UISelectable selectable))
                selectable.enabled = true;
        }
        else if (isLocalPlayer && !n)
        {
            foreach (var panel in allPlayerNickNamePanel)
            {
                panel.DeactivateKick();
            }

            var button = Singleton<LobbyScene>.Instance.PrivateGameButton;
            button.interactable = false;
            // Must be able to use keyboard too
            if (button.TryGetComponent(out UISelectable selectable))
                selectable.enabled = false;
        }
        yield return null;
    }
    public void Start()
    {
        // The local player's object registers itself with CPlayerHelper and copies its synced team
        // id into the game settings.
        if (isLocalPlayer)
        {
            Singleton<CPlayerHelper>.Instance.Player.PlayerLobbyObject = this;
            Singleton<CPlayerHelper>.Instance.Game.TEAM_ID = TeamId;
        }

        if (isClient)
        {
            var lobbyPlayers = FindObjectsOfType<LobbyPlayer>();
            // When this client sees two or more lobby players, the tutorial is not offered and the
            // mode is forced to PVP. OnDestroy turns the tutorial button back on when only one
            // player remains.
            if (lobbyPlayers.Count() > 1)
            {
                var button = Singleton<LobbyUIManager>.Instance._mainMenu._tutorialButton;
                button.interactable = false;
                // Must be able to use keyboard too
                if (button.TryGetComponent(out UISelectable selectable))
                    selectable.enabled = false;
                Singleton<LobbyUIManager>.Instance._mainMenu.SelectGameMode(GameTypes.PVP);
            }

            // Index is used directly as an array index, so it must be within the range of
            // ReadyImages. The ready mark shows IsReady as it stood when this object started.
            Singleton<LobbyScene>.Instance.ReadyImages[Index].gameObject.SetActive(IsReady);
            EventManager.FireLocal<LobbyPlayer>(LocalActionTypes.PlayerJoinToLobby, this);
        }
    }

    #region Server

    [Command]
    public void ChangeType(PlayerType type)
    {
        // Runs on the server. The new type is synced and the lobby merger is told, then every
        // client rebuilds this player's character through CreateChildPlayer using the server's
        // current slot, name and id.
        NetworkType = type;
        Singleton<LobbyMerger>.Instance.UpdateLobby(LobbyActionType.ChangeType, this);
        CreateChildPlayer(type, Index, PlayerName, PlayerId);
    }


    [Command]
    public void SetReadyStatus(bool isReady)
    {
        // The synced flag changes first, then every client raises LobbyPlayerReadyStatus for this
        // player.
        NetworkIsReady = isReady;
        ActivateReadyStatus(this);
    }

    [Command]
    public void FindMatch(GameTypes type, int difficulty)
    {
        Singleton<MatchHelper>.Instance.FindMatch(this, TeamId, type, difficulty);
    }

    [Command]
    public void RequestKick(string playerId)
    {
        // Finds the target among all lobby player objects by PlayerId. An unknown id gives null,
        // and the request is dropped.
        var targetPlayer = FindObjectsOfType<LobbyPlayer>().FirstOrDefault(x => x.PlayerId == playerId);
        if (!IsLeader || targetPlayer == null || targetPlayer.TeamId != TeamId) // only the leader kicks, and only its own party
            return;
        // The RPC is called on the target's object and sent to the target's own connection, so
        // only the kicked client runs DisconnectMe.
        targetPlayer.DisconnectMe(targetPlayer.GetComponent<NetworkIdentity>().connectionToClient);
    }

    [TargetRpc]
    public void DisconnectMe(NetworkConnectionToClient cnn)
    {
        // Runs on the kicked client: it leaves the server, destroys every object tagged "Scripts"
        // and then opens the splash screen.
        NetworkClient.Disconnect();
        Singleton<CPlayerHelper>.Instance.Player.TeamId = null; // signs in again into a party of its own
        var scriptObjects = GameObject.FindGameObjectsWithTag("Scripts").ToList();
        foreach (var o in scriptObjects)
        {
            Destroy(o);
        }
        ScreenManager.Instance.Open(Screens.SPLASH);
    }

    [Command]
    public void SetRunes(RuneData rune1, RuneData rune2)
    {
        // Replaces the whole list instead of adding to it, so a second call keeps only the latest
        // pair. Null arguments are skipped, which leaves zero, one or two runes.
        Runes.Clear();
        if (rune1 != null)
            Runes.Add(rune1);
        if (rune2 != null)
            Runes.Add(rune2);
    }

    [Command]
    public void CancelMatch()
    {
        var team = LobbyRoomHelper.Get(TeamId);
        team.PlayerList.ForEach(x => x.StopFindMatch()); // the search runs on the member who started it
        // Setting WAITING also makes any LookForPVPRoutine still running for this team cancel
        // itself on its next tick, because that loop only continues while the status is
        // LOOKING_FOR_GAME.
        team.Status = RoomStatus.WAITING;
        var roomTeam = LobbyRoomHelper.Get(TeamId);
        if (roomTeam != null)
        {
            // Every member of the team, the caller included, gets the cancel event on its own
            // connection.
            foreach (var otherTeamPlayer in roomTeam.PlayerList)
            {
                ActivateCancelFindMatch(otherTeamPlayer.connectionToClient);
            }
        }
    }

    [Command]
    public void CreateRoomCode()
    {
        // The code created for the caller's team goes to all clients through ActivateRoomCode.
        var code = LobbyRoomHelper.CreateCode(TeamId);
        ActivateRoomCode(code);
    }

    [Command]
    public void SetRoomCode(int code)
    {
        // The team is tagged with the code before the merge, and then all clients get the
        // SetRoomCode event. In LookForPVPRoutine, a tagged team matches only rooms that carry the
        // same code.
        LobbyRoomHelper.SetCode(TeamId, code);
        Singleton<LobbyMerger>.Instance.MergeLobby(code);
        ActivateSetRoomCode(code);
    }

    [Command]
    public void SetGameMode(GameTypes type)
    {
        // Team membership here comes from the NetworkTeam component, not from the TeamId SyncVar.
        // The caller is left out by PlayerId, so only the other members receive the
        // GameModeChanged event.
        var teamId = GetComponent<NetworkTeam>().teamId;
        var players = FindObjectsOfType<LobbyPlayer>().Where(x =>
            x.GetComponent<NetworkTeam>().teamId == teamId && x.PlayerId != this.PlayerId);
        foreach (var player in players)
        {
            player.ActivateGameMode(player.GetComponent<NetworkIdentity>().connectionToClient, type);
        }
    }

    #endregion

    #region ClientRpc

    [TargetRpc]
    public void ActivateGameMode(NetworkConnectionToClient cnn, GameTypes type)
    {
        EventManager.FireLocal<GameTypes>(LocalActionTypes.GameModeChanged, type);
    }

    [ClientRpc]
    public void ActivateRoomCode(int code)
    {
        EventManager.FireLocal<int>(LocalActionTypes.CreateRoomCode, code);
    }

    [ClientRpc]
    public void ActivateSetRoomCode(int code)
    {
        EventManager.FireLocal<int>(LocalActionTypes.SetRoomCode, code);
    }

    [ClientRpc]
    public void CreateChildPlayer(PlayerType type, int slotIndex, string playerName, string playerId)
    {
        // Returns early unless the id sent by the server equals this copy's synced PlayerId.
        if (PlayerId != playerId)
            return;
        
        // Any earlier character model is removed before the new one is loaded, so a change of type
        // does not pile up models under this object.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        var theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;
        // The prefab path is built from the local player's current theme and the type name, so
        // each client loads the model for its own theme.
        var character = Instantiate(Resources.Load<GameObject>(
            $"Themes/{theme}/Prefabs/Characters/Lobby/{type}"));

        // Parent to the object.
        character.transform.SetParent(transform);

        // And now we can set its TRS:
        character.transform.localPosition = Vector3.zero;
        character.transform.localRotation = Quaternion.identity;
        character.transform.localRotation = Quaternion.identity;
        var euler = character.transform.localRotation;
        // The model is turned 180 degrees about Y, relative to this object.
        euler.eulerAngles = new Vector3(0, 180, 0);
        character.transform.localRotation = euler;
        // This object, not the model, is moved onto the LobbySlotContainer whose Index equals
        // slotIndex. If the scene has no such slot, targetTransform stays null and the next line
        // throws.
        var targetTransform = FindObjectsOfType<LobbySlotContainer>().FirstOrDefault(x => x.Index == slotIndex);
        transform.position = targetTransform.transform.position;
        transform.rotation = targetTransform.transform.rotation;
        if (isLocalPlayer)
        {
            // Only the local client records the chosen type and shows it in the bottom panel.
            Singleton<CPlayerHelper>.Instance.Player.Type = type;
            Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.SetCharacter(type);
        }

        // The lineup is checked again on every client after each character change.
        CheckGameStatus(playerName);
        
        HandleLeader(false, IsLeader); // Liderse herkese haber vermek için
        
        // Fills in and shows the name panel for this slot. OnDestroy clears and hides the same
        // panel.
        var playerNickNamePanel = FindObjectsOfType<PlayerNickNamePanel>().FirstOrDefault(x => x.Index == Index);

        if (playerNickNamePanel != null)
        {
            playerNickNamePanel.SetData(playerName);
            playerNickNamePanel.Show();
        }

        // First-time players go straight into the tutorial. Three seconds after the loading text,
        // the tutorial mode is selected and readiness is sent to the server, and two seconds later
        // (five in total) the match starts.
        if (isLocalPlayer && !Singleton<CPlayerHelper>.Instance.Player.IsTutorialPlayed)
        {
            var canvas = GameObject.Find("Canvas");
            Singleton<LobbyScene>.Instance?.SetMatchLoadingText(GameTypes.Tutorial, delegate { });

            DOVirtual.DelayedCall(3, delegate
            {
                Singleton<LocalizationHelper>.Instance.RefreshScreen();
                Singleton<LobbyScene>.Instance.SelectGameType(GameTypes.Tutorial);
                Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.SetAsTutorial();
                SetReadyStatus(true);
                DOVirtual.DelayedCall(2, delegate
                {
                    Singleton<LobbyScene>.Instance.StartMatch();
                });
            });
        }
    }

    [TargetRpc]
    public void MergeLobby(NetworkConnectionToClient cnn, List<CustomLobbyPlayer> players)
    {
        // Adds or refreshes each player of the merged lobby in the party panel, on the target
        // client only.
        foreach (var customLobbyPlayer in players)
        {
            Singleton<LobbyUIManager>.Instance.PartyPanel.AddOrUpdate(customLobbyPlayer);
        }
    }

    [TargetRpc]
    public void UpdateLobby(NetworkConnectionToClient cnn, LobbyActionType actionType, CustomLobbyPlayer player)
    {
        // Join and ChangeType both add or refresh the entry. Every other action type removes the
        // player from the party panel.
        if (actionType == LobbyActionType.Join || actionType == LobbyActionType.ChangeType)
        {
            Singleton<LobbyUIManager>.Instance.PartyPanel.AddOrUpdate(player);
        }
        else
        {
            Singleton<LobbyUIManager>.Instance.PartyPanel.Remove(player);
        }
    }

    #endregion

    public void CheckGameStatus(string playerName)
    {
        // Only client instances are counted. The lineup is valid only when no two players share a
        // type and exactly one of them is a Commander. For example, a Commander plus two players
        // of the same other type fails the first rule, and two non-Commanders of different types
        // fail the second.
        var lobbyPlayers = FindObjectsOfType<LobbyPlayer>().Where(x => x.isClient);
        var any = lobbyPlayers.GroupBy(x => x.Type).Any(g => g.Count() > 1);
        var count = lobbyPlayers.Count(x => x.Type == PlayerType.Commander);

        bool isReady = true;
        if (any || count != 1)
        {
            isReady = false;
            Singleton<LobbyUIManager>.Instance._mainMenu._bottomPanel.ShowMessage("You have to choose another character !");
        }


        // The result is passed on whether it is true or false.
        Singleton<LobbyUIManager>.Instance?.OnPlayerChanged(isReady);
    }

    #region Client

    [ClientRpc]
    public void ActivateReadyStatus(LobbyPlayer player)
    {
        EventManager.FireLocal<LobbyPlayer>(LocalActionTypes.LobbyPlayerReadyStatus, player);
    }

    [TargetRpc]
    public void ActivatePlayerDisconnect(NetworkConnectionToClient cnn, int index)
    {
        EventManager.FireLocal<int>(LocalActionTypes.PlayerLeaveFromLobby, index);
    }


    [TargetRpc]
    public void ActivateGameFound(NetworkConnectionToClient cnn, CreateGameResponse response)
    {
        EventManager.FireLocal<CreateGameResponse>(LocalActionTypes.GameCreated, response);
    }

    [TargetRpc]
    public void ActivateRuneList(NetworkConnectionToClient cnn, List<RuneData> data)
    {
        EventManager.FireLocal<List<RuneData>>(LocalActionTypes.LoadRune, data);
    }

    [TargetRpc]
    public void ActivateShowMatchFind(NetworkConnectionToClient cnn, GameTypes type)
    {
        EventManager.FireLocal<GameTypes>(LocalActionTypes.MatchFinding, type);
    }

    [TargetRpc]
    public void ActivateCancelFindMatch(NetworkConnectionToClient cnn)
    {
        EventManager.FireLocal<int>(LocalActionTypes.CancelMatchFinding, 0);
    }

    [TargetRpc]
    public void ActivateMatchFound(NetworkConnectionToClient cnn, int o)
    {
        EventManager.FireLocal<int>(LocalActionTypes.MatchFound, 0);
    }

    #endregion

    #region Server

    public void LookForPVP(string teamId, GameTypes type, int difficulty)
    {
        // Runs on the server. Every member of the searching team is told to show the search
        // screen, then the parameters are stored and the step counter is reset. InvokeRepeating
        // runs the first tick at once and then one every 2 seconds.
        var team = LobbyRoomHelper.Get(teamId);
        if (team != null)
        {
            foreach (var player in team.PlayerList)
            {
                ActivateShowMatchFind(player.connectionToClient, type);
            }
        }

        _activateTeamId = teamId;
        _activeGameType = type;
        _activedifficulty = difficulty;
        _currentFindStep = 0;
        InvokeRepeating(nameof(LookForPVPRoutine), 0, 2); // Cpu oyunu için 2 sekunda bir dönüyor rutin 
    }

    public void StopFindMatch()
    {
        // Cancelling by method name stops only this object's repeating search. CancelMatch calls
        // this on each team member because any of them may own the loop.
        CancelInvoke(nameof(LookForPVPRoutine));
    }


    private void OnDestroy()
    {
        if (isClient)
        {
            var lobbyPlayers = FindObjectsOfType<LobbyPlayer>();
            if (lobbyPlayers.Count() == 1) // 1 player yanı kendisi
            {
                var button = Singleton<LobbyUIManager>.Instance._mainMenu._tutorialButton;
                button.interactable = true;
                if (button.TryGetComponent(out UISelectable selectable))
                    selectable.enabled = true;
            }

            var playerNickNamePanel = FindObjectsOfType<PlayerNickNamePanel>().FirstOrDefault(x => x.Index == Index);

            if (playerNickNamePanel != null)
            {
                playerNickNamePanel.SetLeader(false);
                playerNickNamePanel.SetData(string.Empty);
                playerNickNamePanel.Hide();
            }

            // The remaining lineup is checked again, so the ready state follows a player leaving.
            CheckGameStatus(PlayerName);
        }

        var players = Singleton<LobbyHelper>.Instance.Lobby.Players;


        // Raised on both server and client copies, because it sits outside the isClient check.
        EventManager.FireLocal<LobbyPlayer>(LocalActionTypes.LobbyClientDisconnected, this);
    }

    private List<Color> _colorList = new List<Color> {Color.blue, Color.red, Color.green, Color.black};
    /// <summary>
    /// Counts the ticks of the current search. LookForPVP resets it.
    /// </summary>
    private int _currentFindStep;

    private void LookForPVPRoutine()
    {
        var team = LobbyRoomHelper.Get(_activateTeamId);
        if (team.Status != RoomStatus.LOOKING_FOR_GAME) // Our team is playing or cancelled the search
        {
            CancelInvoke(nameof(LookForPVPRoutine));
            return;
        }
        // Each tick sets the team's game type again to the stored search type.
        team.GameType = _activeGameType;
        // The counter goes up before the check. With RepeatCount 15, ticks 1 to 14 search for
        // rooms, and tick 15 switches to a CPU game without searching.
        _currentFindStep++;
        if (_currentFindStep == RepeatCount)
        {
            _activeGameType = GameTypes.PVE;
            team.GameType = _activeGameType;
            // Unity's integer Random.Range leaves out the upper bound, so the CPU difficulty is -3
            // or -2. It takes the place of the requested difficulty only for this call.
            var difficulty = Random.Range(-3, -1);
            Singleton<MatchHelper>.Instance.SetCpuGame(this, team, team.GameType,difficulty);
            CancelInvoke(nameof(LookForPVPRoutine));
            return;
        }

        // Candidates are other teams still looking for a game. A room that becomes PLAYING drops
        // out of every later scan.
        var rooms = LobbyRoomHelper.Rooms.Values.Where(x => x.TeamId != _activateTeamId &&
                                                            x.Status == RoomStatus.LOOKING_FOR_GAME).ToList();


        var finalRooms = new List<LobbyRoom>();
        // With a room code, only rooms with the same code qualify, whatever their size. Without a
        // code, only rooms without one qualify, and sizes pair within bands: a team of 1 or 2
        // matches a room of 1 or 2, and a team of 3 or 4 matches a room of 3 or 4. Any other team
        // size leaves the list empty, and the tick finds nothing.
        if (team.RoomCode > 0)
        {
            // Custom room code varsa 
            finalRooms = rooms.Where(x => x.RoomCode == team.RoomCode).ToList();
        }
        else if (team.PlayerList.Count == 1)
        {
            finalRooms = rooms.Where(x => (x.PlayerList.Count == 1 || x.PlayerList.Count == 2) && x.RoomCode < 1)
                .ToList();
        }
        else if (team.PlayerList.Count == 2)
        {
            finalRooms = rooms.Where(x => (x.PlayerList.Count == 2 || x.PlayerList.Count == 1) && x.RoomCode < 1)
                .ToList();
        }
        else if (team.PlayerList.Count == 3)
        {
            finalRooms = rooms.Where(x => (x.PlayerList.Count == 3 || x.PlayerList.Count == 4) && x.RoomCode < 1)
                .ToList();
        }
        else if (team.PlayerList.Count == 4)
        {
            finalRooms = rooms.Where(x => (x.PlayerList.Count == 4 || x.PlayerList.Count == 3) && x.RoomCode < 1)
                .ToList();
        }

        // Takes the first candidate in the order the rooms dictionary enumerates them, with no
        // further ranking.
        var otherRoom = finalRooms.FirstOrDefault();
        if (otherRoom != null)
        {
            var teams = new List<string> {team.TeamId, otherRoom.TeamId};
            var rooms2 = new List<string> {"1", "2"};
            var playerTeamDatas = new List<PlayerTeamData>();
            var gameGuid = System.Guid.NewGuid().ToString();
            // The searching team is side 0 and the found room is side 1. Each player's SteamId,
            // type, rune IDs and name go into the PLAYERS list, and the shared game GUID is synced
            // to every player of both teams.
            foreach (var lobbyPlayer in team.PlayerList)
            {
                PlayerTeamData data = new PlayerTeamData();
                data.SteamId = lobbyPlayer.SteamId;
                data.Team = 0;
                data.Role = lobbyPlayer.Type;
                data.Runes = lobbyPlayer.Runes.Select(x => x.ID).ToList();
                data.NickName = lobbyPlayer.PlayerName;
                playerTeamDatas.Add(data);
                lobbyPlayer.NetworkGameGuid = gameGuid;
            }

            foreach (var lobbyPlayer in otherRoom.PlayerList)
            {
                PlayerTeamData data = new PlayerTeamData();
                data.SteamId = lobbyPlayer.SteamId;
                data.Team = 1;
                data.Role = lobbyPlayer.Type;
                data.Runes = lobbyPlayer.Runes.Select(x => x.ID).ToList();
                data.NickName = lobbyPlayer.PlayerName;
                playerTeamDatas.Add(data);
                lobbyPlayer.NetworkGameGuid = gameGuid;
            }

            // Every value is a JSON or plain string except the difficulty number. GAME_TYPE and
            // DIFFICULTY come from this search, and STEAM_ID comes from the player running it.
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                {"TEAMS", JsonConvert.SerializeObject(teams)},
                {"ROOMS", JsonConvert.SerializeObject(rooms2)},
                {"PLAYERS", JsonConvert.SerializeObject(playerTeamDatas)},
                {"GAME_TYPE", _activeGameType.ToString()},
                {"DIFFICULTY", _activedifficulty},
                {"STEAM_ID", SteamId}
            };
            // Marking both rooms PLAYING takes them out of other searches. If the other team has
            // its own loop running, that loop cancels itself on its next tick.
            team.Status = RoomStatus.PLAYING;
            otherRoom.Status = RoomStatus.PLAYING;
            var gameRoom = new GameRoom();
            gameRoom.Teams.Add(team);
            gameRoom.Teams.Add(otherRoom);
            gameRoom.GameGuid = gameGuid;
            // The game room is registered under the same GUID that goes into the request and into
            // every player's synced GameGuid.
            Singleton<GameRoomHelper>.Instance.AddOrUpdate(gameRoom);
            dictionary.Add("GAME_GUID",gameRoom.GameGuid);
            Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GameCreate, dictionary, true));
            var allPlayers = new List<LobbyPlayer>();
            allPlayers.AddRange(team.PlayerList);
            allPlayers.AddRange(otherRoom.PlayerList);
            foreach (var lobbyPlayer in allPlayers)
            {
                // Every player of both teams gets the MatchFound event on their own connection.
                ActivateMatchFound(lobbyPlayer.GetComponent<NetworkIdentity>().connectionToClient, 0);
            }
            // The loop stops only here or at the CPU fallback. If no room is found, the next tick
            // searches again.
            CancelInvoke(nameof(LookForPVPRoutine));
        }
    }

    #endregion
}
