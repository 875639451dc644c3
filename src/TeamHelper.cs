/*
 * Keeps one record per team, each holding its castle and a dictionary of players keyed by
 * PlayerId. Start builds these records for teams 0 to TeamCount - 1. Static lookups then resolve
 * castles, players and production level through the singleton.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class TeamHelper : Singleton<TeamHelper>
{
    [SerializeField]
    private List<TeamData> _teams = new List<TeamData>();
    public List<ActivePlayerTeamData> Players = new List<ActivePlayerTeamData>();

    public void Start()
    {
        // The records are created in Start, so lookups made before Start find no team.
        base.Awake();
        Singleton<TeamHelper>.Instance._teams = new List<TeamData>();
        for (int i = 0; i < Singleton<SettingsHelper>.Instance.TeamCount; i++)
        {
            TeamData _teamData = new TeamData(i);
            Singleton<TeamHelper>.Instance._teams.Add(_teamData);
        }
    }

    public static Castle GetCastle(int team)
    {
        TeamData _data = Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == team);
        // Returns null when no team has that number or its castle has not been set.
        return _data?.Castle;
    }

    public static Castle GetEnemyCastle(int team)
    {
        // Picks the first team whose number differs, which is the other team when there are two. A
        // team with a different number must exist, or reading Castle fails.
        return Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team != team).Castle;
    }

    public static void SetCastle(Castle castle)
    {
        Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == castle.Team).Castle = castle;
    }

    public static Player GetPlayer(int team, string id)
    {
        // These lookups require the team to exist. When no player matches, the default pair is
        // returned and its Value is null.
        return Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == team).Players.FirstOrDefault(y => y.Value.PlayerId == id).Value;
    }

    public static Player GetPlayerBySteamId(int team, string steamId)
    {
        return Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == team).Players.FirstOrDefault(y => y.Value.SteamId == steamId).Value;
    }

    public static Player GetPlayer(int team, PlayerType type)
    {
        return Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == team).Players.FirstOrDefault(y => y.Value.Type == type).Value;
    }

    public static List<Player> GetPlayers(int team)
    {
        return Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == team).Players.Values.ToList();
    }
    public static XResourceTypes GetProductionLevel(int team)
    {
        return Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == team).ProductionLevel;
    }

    public static CastleObject GetCastleObject(XItemTypes type, int team)
    {
        // Searches every CastleObject in the scene on each call and returns the first match for
        // team and type, or null.
        return Object.FindObjectsOfType<CastleObject>().FirstOrDefault(x => x.Team == team && x.Type == type);
    }

    public static void AddPlayer(Player player)
    {
        TeamData _data = Singleton<TeamHelper>.Instance._teams.FirstOrDefault(x => x.Team == player.Team);
        if (_data != null)
        {
            // A player whose PlayerId is already stored replaces the old entry. A player whose
            // team is unknown is ignored.
            if (_data.Players.ContainsKey(player.PlayerId))
            {
                _data.Players[player.PlayerId] = player;
                return;
            }

            _data.Players.TryAdd(player.PlayerId, player);
        }
    }

    public static int PlayerCount()
    {
        int _count = 0;
        for (int i = 0; i < Singleton<TeamHelper>.Instance._teams.Count; i++)
        {
            _count += Singleton<TeamHelper>.Instance._teams[i].Players.Count;
        }

        return _count;
    }
}
