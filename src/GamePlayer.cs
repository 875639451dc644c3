/*
 * Sets up a networked player character from both sides of the connection. On the owning client,
 * Start reads the stored `Twitch` tokens and calls the `SetData` command, which runs on the
 * server. The server checks the id, fills team, role and stats from `GameScenario`, starts
 * healing, spawns child objects, optionally activates the team channel and sends roster data back.
 * When a `CreatePlayer` local event names this `PlayerId`, `OnPlayerCreate` builds the themed
 * character once, sets layers and name labels, and on the local player also starts the castle and
 * asks for the last game state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JallaRia;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Event = JallaRia.Event;

public class GamePlayer : Player
{
    public bool PlayerCreated;

    public override void Awake()
    {
        base.Awake();
        // Registering in Awake puts the handler in place before Start runs. Every instance
        // receives each message, so the handler filters by `PlayerId` itself.
        EventManager.SubscribeLocal<PlayerMessage>(LocalActionTypes.CreatePlayer, OnPlayerCreate);
    }

    public override void Start()
    {
        base.Start();
        GetComponent<CharacterController>().enabled = true;
        // `PlayerPrefs.GetString` returns an empty string when the key is absent, so a player who
        // never stored tokens gets empty values here.
        Singleton<CPlayerHelper>.Instance.Twitch.AccessToken = PlayerPrefs.GetString("access_token");
        Singleton<CPlayerHelper>.Instance.Twitch.RefreshToken = PlayerPrefs.GetString("refresh_token");

        if (isLocalPlayer)
        {
            // `IsActivated` only records whether an access token was ever stored, not whether it
            // still works.
            Singleton<CPlayerHelper>.Instance.Twitch.IsActivated = PlayerPrefs.HasKey("access_token");
            Singleton<CPlayerHelper>.Instance.Twitch.AccessToken = PlayerPrefs.GetString("access_token");
            Singleton<CPlayerHelper>.Instance.Twitch.RefreshToken = PlayerPrefs.GetString("refresh_token");
            // Because `SetData` is a `[Command]`, this call executes on the server for this
            // object. Only the local player sends it.
            SetData(Singleton<CPlayerHelper>.Instance.Player.SteamId.ToString(),
                Singleton<CPlayerHelper>.Instance.Player.NickName, Singleton<CPlayerHelper>.Instance.Twitch);
        }
        
       
    }

    private void OnDestroy()
    {
        // The role panel is cleared only on clients whose own server object is on this player's
        // team, the same team check `OnPlayerCreate` uses before writing the name.
        if (isClient && Team == Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.Team)
        {
            var panel = Singleton<UIManager>.Instance.MainPanel.playerNames.FirstOrDefault(x => x.type == Type);
            panel?.DisablePlayerPanel();
                       
        }
    }

    private void OnPlayerCreate(PlayerMessage message)
    {
        // A `None` type has no role name to build a prefab path from, so the message is dropped.
        if (message.Type == PlayerType.None)
        {
            return;
        }

        // `PlayerCreated` makes creation one-time per instance. A repeated message would otherwise
        // instantiate a second actor and call `nameLabels.Add` again with the same `PlayerId` key.
        if (message.PlayerId == PlayerId && !PlayerCreated)
        {
            PlayerCreated = true;
            var theme = Singleton<CPlayerHelper>.Instance.Player.CurrentTheme;
            var culture = new System.Globalization.CultureInfo("en-US");
            var textInfo = culture.TextInfo;
            // For example, `PlayerType.Engineer` becomes "Engineer", which loads
            // `Themes/<theme>/Prefabs/Characters/Engineer` under the current theme.
            var role = textInfo.ToTitleCase(message.Type.ToString());
            var playerObject = SetActor(Resources.Load<GameObject>("Themes/" + theme + "/Prefabs/Characters/" + role));
            var castle = CTeamHelper.GetTeamCastle(Team);
            if (isLocalPlayer)
            {
                
                Singleton<CPlayerHelper>.Instance.SetGameObject(this,playerObject);
                if (message.Type== PlayerType.Commander)
                {
                    Singleton<CPlayerHelper>.Instance.Player.PlayerServerObject.GetComponent<NetworkTeam>().forceShown = true;
                }
                EventManager.FireLocal<int>(LocalActionTypes.TeamSelected, Team);
                castle.GetComponent<CastleManager>().Init();
                // The last game state is requested four seconds after the local player's character
                // is created.
                StartCoroutine(LastStateRoutine());
            }

            NameLabel labelText;
            // Commanders get the layer at their team's index. Every other role shares the last
            // entry of `PlayerRoleLayers`.
            if (message.Type == PlayerType.Commander)
            {
                gameObject.layer = Singleton<SettingsHelper>.Instance.PlayerRoleLayers[Team].ToLayer();
            }
            else
            {
                gameObject.layer = Singleton<SettingsHelper>.Instance.PlayerRoleLayers.Last().ToLayer();
            }
            
            castle.HideOfflineSlot(Type);
            
            // `pl` is found now, but the team comparison runs three seconds later inside the
            // `DOVirtual` callback. The name is written only into a panel belonging to the local
            // player's team.
            var pl = FindObjectsOfType<Player>().FirstOrDefault(x => x.isLocalPlayer);
            DOVirtual.DelayedCall(3, () =>
            {
                if (Team == pl.Team)
                {
                    var panel = Singleton<UIManager>.Instance.MainPanel.playerNames.FirstOrDefault(x => x.type == Type);
                    panel.ChangeName(NickName);
                   
                  
                }
            });
            
            labelText = Singleton<UIManager>.Instance.MainPanel.SetNamePanel(NickName, transform, false);
           
            // Labels are keyed by `PlayerId`. `Dictionary.Add` throws on a repeated key, which the
            // `PlayerCreated` guard prevents for a single instance.
            Singleton<UIManager>.Instance.MainPanel.nameLabels.Add(PlayerId, labelText);
        }

    }
    IEnumerator LastStateRoutine()
    {
        yield return new WaitForSeconds(4);
        RequestGameLastState();
    }
    /// <summary>
    /// The instance is parented under this player, so it moves with it.
    /// </summary>
    public GameObject SetActor(GameObject go)
    {
        return Instantiate(go, transform);
    }

    [Command]
    public void SetData(string steamId, string nickName, TwitchData twitch)
    {
        // The call is ignored unless the sent id matches the `SteamId` already on this object, so
        // a client cannot configure another player's object.
        if (steamId != SteamId) // the id its connection was given the player for (GameNetworkManager.CreatePlayer)
            return;
        var currentPlayer =
            Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.SteamId == steamId);
        NetworkTeam = currentPlayer.Team;
        gameObject.layer = JallaRia.Utils.ToLayer(Singleton<SettingsHelper>.Instance.TeamLayers[Team]);
        NetworkNickName = nickName;
        NetworkType = currentPlayer.Role;
        Castle = TeamHelper.GetCastle(Team);
        var declaration = GameScenario.GetPlayerDecleration(Type, Team);
        NetworkMaxHealth = declaration.Health;
        // `MaxHealth` comes from the team-scaled declaration, so starting health already includes
        // rune and gate multipliers.
        NetworkHealth = MaxHealth;
        HealInterval = declaration.HealInterval;
        HealAmount = declaration.HealAmount;
        NetworkMoveSpeed = declaration.MoveSpeed;
        NetworkRotationSpeed = declaration.RotationSpeed;
        GetComponent<Booster>().Set();
        // With a zero delay, the first heal runs at once and then repeats every `HealInterval`
        // seconds.
        InvokeRepeating(nameof(Heal), 0, HealInterval);

        EventManager.FireLocal<Player>(LocalActionTypes.ClientReady, this);

        // Only this team's chosen runes are serialized, and only the owner variant of the child
        // creation receives them.
        string runes = JsonConvert.SerializeObject(Singleton<RuneHelper>.Instance.ChoosenRunes.Where(x => x.Team == Team).ToList());
        
        CreatePlayerChildForOwner(PlayerMessage.Create(PlayerId, Type), runes);
        CreatePlayerChild(PlayerMessage.Create(PlayerId, Type));


        if (twitch.IsActivated)
        {
            TwitchManager.ActivateTeamChannel(steamId, Team, twitch.AccessToken ,
                twitch.RefreshToken,
                () => { ActivateTwitch(GameResponse.Ok("success")); }, e =>
                {
                    var ni = GetComponent<NetworkIdentity>();
                    ActivateError(ni.connectionToClient, e);
                });
        }
        
        var list = new List<CastlePlayer>();
        // `WIN_COUNTS` is a JSON list matched to players by `steam_id`.
        var result = JsonConvert.DeserializeObject<List<WinCounts>>(GameNetworkManager.Instance.CurrentGame.WIN_COUNTS);

        // A negative `DIFFICULTY` marks a bot game. In that case, players with `SteamId` "0" get a
        // random win count from 10 to 99, since the integer `Random.Range` excludes its upper
        // bound.
        var isBot = GameNetworkManager.Instance.CurrentGame.DIFFICULTY < 0;

        // Team 0 is added before team 1, so the roster sent back is grouped by team. Players with
        // any other team value are left out.
        var team1 = GameNetworkManager.Instance.CurrentGame.Players.Where(x => x.Team == 0).ToList();
        var team2 = GameNetworkManager.Instance.CurrentGame.Players.Where(x => x.Team == 1).ToList();
        var playerLists = new List<PlayerTeamData>();
        playerLists.AddRange(team1);
        playerLists.AddRange(team2);


        foreach (var player in playerLists)
        {
            var castlePlayer = new CastlePlayer();
            castlePlayer.NickName = player.NickName;
            castlePlayer.Type = player.Role;
            castlePlayer.Team = player.Team;
            castlePlayer.WinCount = result.FirstOrDefault(x => x.steam_id == player.SteamId).win_count;
            if (isBot && player.SteamId == "0")
            {
                castlePlayer.WinCount = UnityEngine.Random.Range(10, 100);
            }

            var currentActivePlayer =
                Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.SteamId == player.SteamId);
            if (currentActivePlayer != null)
            {
                // A null or short `Runes` list yields -1 for the missing entries, which leaves
                // that rune field unset.
                var rune1 = currentActivePlayer.Runes?.Count > 0 ? currentActivePlayer.Runes[0] : -1;
                var rune2 = currentActivePlayer.Runes?.Count > 1 ? currentActivePlayer.Runes[1] : -1;
                if (rune1 > -1)
                {
                    castlePlayer.Rune1 = Singleton<RuneHelper>.Instance.GetRune(rune1);
                }

                if (rune2 > -1)
                {
                    castlePlayer.Rune2 = Singleton<RuneHelper>.Instance.GetRune(rune2);
                }
            }

            list.Add(castlePlayer);
        }

        
            var ni = GetComponent<NetworkIdentity>();
            // The finished roster goes only to the owning client's connection.
            SetGameData(ni.connectionToClient, list);
    }
}
