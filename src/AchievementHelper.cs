/*
 * Tracks each player's achievement counters for the current match and reports unlocks and totals.
 * Init clears OldData and asks the web API for every player's stored record. The replies arrive
 * later through the GetAchievements event and are appended to OldData. During play, UpdateValue
 * raises the matching counter and, the first time a threshold is reached with its claimed flag
 * unset, sets the flag and unlocks the achievement on that player's client through
 * ActivateAchievemenet. SendData posts every record's counters together with the current game's
 * ID.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AchievementHelper : Singleton<AchievementHelper>
{
    /// <summary>
    /// One record per API reply, in arrival order rather than player order. Lookups match on
    /// STEAM_ID, so the order does not matter.
    /// </summary>
    public List<AchievementData> OldData;
    void Start()
    {
        // Replies can arrive at any time after this, so Init must have created OldData before the
        // first reply comes back.
        EventManager.Subscribe<AchievementData>(ActionTypes.GetAchievements, OnPlayerAchievementDataLoaded);
    }
    public void Init(List<PlayerTeamData> players)
    {
        // A fresh list drops the records from an earlier match before new requests go out.
        OldData = new List<AchievementData>();
        LoadOldData(players);
    }
    public void OnPlayerAchievementDataLoaded(AchievementData data)
    {
        if (data == null)
        {
            // A null reply still adds a blank record, so every reply has an entry and SendData
            // posts it too.
            OldData.Add(new AchievementData());
        }
        else
        {
            OldData.Add(data);
        }
    }
    public void LoadOldData(List<PlayerTeamData> players)
    {
        for (int i = 0; i < players.Count; i++)
        {
            // A SteamId of "0" sends no request, so such a player gets no record and UpdateValue
            // skips them.
            if (players[i].SteamId != "0")
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("STEAM_ID", players[i].SteamId);
                // Each request is asynchronous. Its result reaches OnPlayerAchievementDataLoaded
                // instead of being returned here.
                Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GetAchievements, parameters, true));

            }
        }
    }
    /// <summary>
    /// Looks up the player by team and Steam ID and unlocks the achievement only on that player's
    /// own client connection. If the player or its NetworkIdentity is not found, it does nothing.
    /// </summary>
    public void ActivateAchievemenet(Achievements type, int team,string steamId)
    {
        Player player = TeamHelper.GetPlayerBySteamId(team, steamId);
        if (player != null)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity != null)
            {
                player.ActivateAchievement(identity.connectionToClient, type);
            }
           
        }
       
    }
    /// <summary>
    /// Sends one request per record in OldData. GAME_ID is read from the current game on each pass.
    /// The claimed flags are not included, only the counters.
    /// </summary>
    public void SendData()
    {
        foreach (var item in OldData)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("STEAM_ID", item.STEAM_ID);
            parameters.Add("MINION_KILL_COUNT", item.MINION_KILL_COUNT);
            parameters.Add("DIAMOND_MINION_KILL_COUNT", item.DIAMOND_MINION_KILL_COUNT);
            parameters.Add("MINION_KILL_BALISTA_COUNT", item.MINION_KILL_BALISTA_COUNT);
            parameters.Add("MINION_PRODUCTION", item.MINION_PRODUCTION);
            parameters.Add("WIN_COMPETITIVE_COUNT", item.WIN_COMPETITIVE_COUNT);
            parameters.Add("GAME_ID", GameNetworkManager.Instance.CurrentGame.GAME_ID);
            Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.SendAchievements, parameters, true));
        }
    }
    /// <summary>
    /// Each branch adds one to one counter. Players without a loaded record are skipped. steamId is
    /// read only by the ballista branch; the other branches credit every player on the given team.
    /// </summary>
    public void UpdateValue(Achievements type, int team, string steamId = null)
    {
        if(type == Achievements.Kill_100_minion_equiped_diamond_armor)
        {
            // Diamond-armor kills are credited to the whole team, not to one killer.
            foreach (Player player in TeamHelper.GetPlayers(team))
            {
                AchievementData achievementData = OldData.FirstOrDefault(x => x.STEAM_ID == player.SteamId);
                if (achievementData == null)
                {
                    continue;
                }
                achievementData.DIAMOND_MINION_KILL_COUNT++;
                if(achievementData.DIAMOND_MINION_KILL_COUNT >= 100 && !achievementData.DIAMOND_MINION_KILL_CLAIMED)
                {
                    achievementData.DIAMOND_MINION_KILL_CLAIMED = true;
                    ActivateAchievemenet(type, player.Team, player.SteamId);
                }
            }
        }
        else if(type== Achievements.Kill_100_minion_with_ballista)
        {
            // Ballista kills credit only the single player with this Steam ID.
            Player player = TeamHelper.GetPlayerBySteamId(team, steamId);
            if(player != null)
            {
                AchievementData achievementData = OldData.FirstOrDefault(x => x.STEAM_ID == player.SteamId);
                if (achievementData == null)
                {
                    // This branch concerns only one player, so a missing record ends the call.
                    return;
                }
                achievementData.MINION_KILL_BALISTA_COUNT++;
                if (achievementData.MINION_KILL_BALISTA_COUNT >= 100 && !achievementData.MINION_KILL_BALISTA_CLAIMED)
                {
                    achievementData.MINION_KILL_BALISTA_CLAIMED = true;
                    ActivateAchievemenet(type, player.Team, player.SteamId);
                }
            }
        }
        else if(type== Achievements.Produce_500_minion)
        {
            foreach (Player player in TeamHelper.GetPlayers(team))
            {
                AchievementData achievementData = OldData.FirstOrDefault(x => x.STEAM_ID == player.SteamId);
                if (achievementData == null)
                {
                    continue;
                }
                achievementData.MINION_PRODUCTION++;
                if (achievementData.MINION_PRODUCTION >= 500 && !achievementData.MINION_PRODUCTION_CLAIMED)
                {
                    achievementData.MINION_PRODUCTION_CLAIMED = true;
                    ActivateAchievemenet(type, player.Team, player.SteamId);
                }
            }
        }
        else if(type== Achievements.Kill_500_minions)
        {
            foreach (Player player in TeamHelper.GetPlayers(team))
            {
                AchievementData achievementData = OldData.FirstOrDefault(x => x.STEAM_ID == player.SteamId);
                if (achievementData == null)
                {
                    continue;
                }
                achievementData.MINION_KILL_COUNT++;
                // Only one tier can unlock per call because of the else-if. For example, if the
                // count goes from 999 to 1000 while the 500 tier is still unclaimed, only the 500
                // tier unlocks. The 1000 tier then unlocks on the next increment, at 1001.
                if (achievementData.MINION_KILL_COUNT >= 500 && !achievementData.MINION_500_KILL_CLAIMED)
                {
                    achievementData.MINION_500_KILL_CLAIMED = true;
                    ActivateAchievemenet(type, player.Team, player.SteamId);
                }
                else if (achievementData.MINION_KILL_COUNT >= 1000 && !achievementData.MINION_1000_KILL_CLAIMED)
                {
                    achievementData.MINION_1000_KILL_CLAIMED = true;
                    ActivateAchievemenet(Achievements.Kill_1000_minions, player.Team, player.SteamId);
                }
            }

        }
        else if (type == Achievements.Win_25_competitive_game)
        {
            foreach (Player player in TeamHelper.GetPlayers(team))
            {
                AchievementData achievementData = OldData.FirstOrDefault(x => x.STEAM_ID == player.SteamId);
                if (achievementData == null)
                {
                    continue;
                }
                achievementData.WIN_COMPETITIVE_COUNT++;
                // Works like the minion tiers: at most one of the 25 and 100 wins unlocks per
                // call, with the 25 tier first.
                if (achievementData.WIN_COMPETITIVE_COUNT >= 25 && !achievementData.WIN_COMPETITIVE_25_CLAIMED)
                {
                    achievementData.WIN_COMPETITIVE_25_CLAIMED = true;
                    ActivateAchievemenet(type, player.Team, player.SteamId);
                }
                else if (achievementData.WIN_COMPETITIVE_COUNT >= 100 && !achievementData.WIN_COMPETITIVE_100_CLAIMED)
                {
                    achievementData.WIN_COMPETITIVE_100_CLAIMED = true;
                    ActivateAchievemenet(Achievements.Win_100_competitive_game, player.Team, player.SteamId);
                }
            }
        }
    }
}
