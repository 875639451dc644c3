/*
 * Runs the server-side match lifecycle: a per-second pre-game countdown pushed to both castles,
 * the start of game systems when it reaches zero, win achievements and shutdown when a team loses,
 * and the initial scene sync for a player who becomes ready. GameNetworkManager calls
 * StartCoolDown after creating the castles and fires GameEnded when a team has no online players
 * left. The GameData flags are shared with GameNetworkManager, which reads IsGameEnded.
 */
using Mirror;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class GameServerManager : Singleton<GameServerManager>
{
    /// <summary>
    /// Holds the countdown value and the IsGameStarted and IsGameEnded flags for the one match this
    /// server runs.
    /// </summary>
    public GameServerData GameData = new GameServerData();
    /// <summary>
    /// GameNetworkManager resets these to false when a player of team 0 or team 1 disconnects.
    /// </summary>
    public bool Ballista1Created;
    public bool Ballista2Created;

    private void Start()
    {
        EventManager.SubscribeLocal<Player>(LocalActionTypes.ClientReady, OnPlayerConnectedToGame);
        EventManager.SubscribeLocal<int>(LocalActionTypes.GameEnded, OnGameEnded);
    }

    /// <summary>
    /// Tutorial games count down 3 seconds and start with castle 0 at 50 below its health; other
    /// games use the scenario's cooldown. PVE games also set up the CPU as Team2 at the game's
    /// difficulty.
    /// </summary>
    public void StartCoolDown()
    {
        if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "Tutorial")
        {
            this.GameData.CoolDownTime = 3;
            var cm = TeamHelper.GetCastle(0);
            cm.NetworkHealth = cm.Health - 50;

        }
        else
        {
            this.GameData.CoolDownTime = Singleton<GameScenario>.Instance.Game.CoolDownTime;

        }


        if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "PVE")
        {
            Singleton<CPUGameHelper>.Instance.Init(TeamEnum.Team2, GameNetworkManager.Instance.CurrentGame.DIFFICULTY);
        }

        // The first tick comes one second after the call, then one per second.
        InvokeRepeating(nameof(CountDownCoolDown), 1, 1);
    }

    /// <summary>
    /// Both castles receive the value on every tick. Starting from 3, the ticks push 2, 1 and 0,
    /// and at 0 the game starts, about three seconds after StartCoolDown.
    /// </summary>
    private void CountDownCoolDown()
    {
        this.GameData.CoolDownTime--;

        var cm = TeamHelper.GetCastle(0);
        var cm2 = TeamHelper.GetCastle(1);

        cm.NetworkCoolDownTime = this.GameData.CoolDownTime;
        cm2.NetworkCoolDownTime = this.GameData.CoolDownTime;
        if (this.GameData.CoolDownTime <= 0)
        {
            this.GameData.IsGameStarted = true;
            cm.NetworkCoolDownIsEnded = true;
            cm2.NetworkCoolDownIsEnded = true;

            cm.ActivateCoolDownFinished();
            cm2.ActivateCoolDownFinished();

            CancelInvoke(nameof(CountDownCoolDown));

            //start desicion gates
            Singleton<DesicionGatesHelper>.Instance.Init();

            // StartCpuGame is called for every game type, not only PVE.
            Singleton<CPUGameHelper>.Instance.StartCpuGame();


            Singleton<EconomyHelper>.Instance.StartPassiveIncome();
        }
    }

    /// <summary>
    /// The team argument is the losing team, and the winner is the other one: 0 gives winner 1, and
    /// any other value gives winner 0.
    /// </summary>
    private void OnGameEnded(int team)
    {
        if (this.GameData.IsGameEnded)
            return;

        //end game

        var parameters = new Dictionary<string, object>()
        {
            {"GAME_GUID",GameNetworkManager.Instance.CurrentGame.GAME_GUID},
        };

        // Reports the end to the web API before IsGameEnded is set; the early return above keeps a
        // second GameEnded from reporting again.
        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.EndGame, parameters, true));

        //end game
        this.GameData.IsGameEnded = true;

        var winnerTeam = (team == 0) ? 1 : 0;


        // FirstOrDefault finds at most one player per role, so only the first such player on the
        // winning team gets the role achievement. A role with no player, as on a CPU team, yields
        // null and is skipped.
        var winnerPlayerCommand = Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.Team == winnerTeam && x.Role == PlayerType.Commander);

        var winnerPlayerEng =
            Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.Team == winnerTeam && x.Role == PlayerType.Engineer);

        var winnerPlayerArm =
            Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.Team == winnerTeam && x.Role == PlayerType.Armorer);

        var winnerPlayerBlack =
            Singleton<TeamHelper>.Instance.Players.FirstOrDefault(x => x.Team == winnerTeam && x.Role == PlayerType.Blacksmith);

        var winnerTeamCastle = TeamHelper.GetCastle(winnerTeam);

        if (winnerPlayerCommand != null)
        {
            Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Commander_1_game_win, winnerTeam, winnerPlayerCommand.SteamId);
        }

        if (winnerPlayerEng != null)
        {
            Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Engineer_1_game_win, winnerTeam, winnerPlayerEng.SteamId);
        }

        if (winnerPlayerArm != null)
        {
            Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Armorer_1_game_win, winnerTeam, winnerPlayerArm.SteamId);
        }

        if (winnerPlayerBlack != null)
        {
            Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Blacksmith_1_game_win, winnerTeam, winnerPlayerBlack.SteamId);
        }


        // The castle's Ach flags record what happened during the match; each one left false awards
        // its achievement to every winning player.
        if (winnerTeamCastle != null)
            if (!winnerTeamCastle.AchDamageTaken)
            {
                foreach (var player in TeamHelper.GetPlayers(winnerTeam))
                {
                    {
                        Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Win_game_without_take_castle_damage, winnerTeam, player.SteamId);
                    }
                }
            }
        if (winnerTeamCastle != null)
            if (!winnerTeamCastle.AchObjectBought)
            {
                foreach (var player in TeamHelper.GetPlayers(winnerTeam))
                {
                    Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Win_game_without_buy, winnerTeam, player.SteamId);
                }
            }

        if (winnerTeamCastle != null)
            if (!winnerTeamCastle.AchWrongWear)
            {
                foreach (var player in TeamHelper.GetPlayers(winnerTeam))
                {
                    Singleton<AchievementHelper>.Instance.ActivateAchievemenet(Achievements.Win_game_without_minion_trash, winnerTeam, player.SteamId);
                }
            }


        // Counts toward the competitive-win achievement only for PVP, or for PVE with a negative
        // difficulty.
        if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "PVP" ||
            (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "PVE" && GameNetworkManager.Instance.CurrentGame.DIFFICULTY < 0))
        {
            Singleton<AchievementHelper>.Instance.UpdateValue(Achievements.Win_25_competitive_game, winnerTeam);

        }

        // Sent once, after all awards above are recorded.
        Singleton<AchievementHelper>.Instance.SendData();

        StartCoroutine(CloseServer());

    }

    /// <summary>
    /// Quits the application eight seconds after the game ends.
    /// </summary>
    IEnumerator<WaitForSeconds> CloseServer()
    {
        yield return new WaitForSeconds(8);

        Application.Quit();
    }

    /// <summary>
    /// From the editor context menu, this fires GameEnded with team 1 as the loser, so team 0 wins.
    /// </summary>
    [ContextMenu("TEST ACH")]
    public void TestGameEnd()
    {
        EventManager.FireLocal<int>(LocalActionTypes.GameEnded, 1);

    }


    /// <summary>
    /// Runs on ClientReady: the player joins TeamHelper and is flagged ready over the network.
    /// </summary>
    public void OnPlayerConnectedToGame(Player player)
    {
        TeamHelper.AddPlayer(player);
        player.NetworkReady = true;

    }

    /// <summary>
    /// Syncs the current scene to one newly ready client over its connection. The steps are: castle
    /// defaults, child objects for both teams' castle objects, its own castle's broken walls, one
    /// child per existing Player (itself included), its team's chosen gates, its unit queue, then
    /// the completion calls, the load check and its equipment.
    /// </summary>
    public void SendSceneToPlayer(Player player)
    {
        

        var playerCastle = TeamHelper.GetCastle(player.Team);
        var conn = player.GetComponent<NetworkIdentity>().connectionToClient;

        playerCastle.SetDefaultsForPlayer(conn);

        var firstObjects = FindObjectsOfType<CastleObject>().Where(x => x.Team == 0).ToList();
        foreach (var x in firstObjects)
        {
            x.CreateChildForPlayer(conn);
        }
        var secondObjects = FindObjectsOfType<CastleObject>().Where(x => x.Team == 1).ToList();
        foreach (var x in secondObjects)
        {
            x.CreateChildForPlayer(conn);
        }
        var castle = TeamHelper.GetCastle(0);
        var castle2 = TeamHelper.GetCastle(1);
        if (player.Team == 0)
        {
            castle.SetState(conn, castle.BrokenWalls);
        }
        else if (player.Team == 1)
        {
            castle2.SetState(conn, castle2.BrokenWalls);

        }



        //tell me other players
        foreach (var p in FindObjectsOfType<Player>())
        {
            player.CreatePlayerChild(PlayerMessage.Create(p.PlayerId, p.Type));
        }

        //tell me selected gates
        var selectedGates = Singleton<DesicionGatesHelper>.Instance.SelectedGates.Where(x => x.Team == player.Team).ToList();
        foreach (var map in selectedGates)
        {
            var data = JsonConvert.SerializeObject(map);

            // Sends each of the team's chosen gates as JSON; the -1 is passed as it stands.
            playerCastle.ActivateDesicionGate(player.Team, data, -1);
        }

        var queueData = Singleton<UnitQueueHelper>.Instance.GetTeamQueue(player.Team);
        playerCastle.AddToQueue(conn, player.Team, queueData);

        playerCastle.SetDefaults();
        playerCastle.AllObjectsCreated();

        // Only team 1's castle objects are passed to the load check.
        player.CheckGameLoaded(secondObjects);

        Singleton<UnitManager>.Instance.SendEquipmentsToPlayer(player.GetComponent<NetworkIdentity>().connectionToClient, player);
    }

}
