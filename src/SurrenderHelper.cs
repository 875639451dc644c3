/*
 * Runs surrender votes per team. StartVote records the starter's yes vote and starts a coroutine
 * that counts down the vote time. When time runs out, CheckResult either kills the castle or
 * resets the team's data with a cooldown. Update counts that cooldown down each frame and ends it
 * on the castle. A separate once-per-second counter sets CoolDownEnded after CoolDownEnd ticks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SurrenderHelper : Singleton<SurrenderHelper>
{
    public float SurrenderTimeLeft;
    public Dictionary<int, SurrenderData> Votes = new Dictionary<int, SurrenderData>();
    public Dictionary<int, Coroutine> Routines = new Dictionary<int, Coroutine>();
    public int CoolDownEnd = 300;
    public int CoolDownTimer;
    public bool CoolDownEnded;
    public override void Awake()
    {
        base.Awake();
        // Votes and Routines are seeded for teams 0 and 1, and Update indexes Votes by 0 to Count
        // - 1, so team numbers must be those keys.
        Votes.Add(0, new SurrenderData());
        Votes.Add(1, new SurrenderData());
        Routines.Add(0, null);
        Routines.Add(1, null);
        // Ticks every second from start. With CoolDownEnd at 300, CoolDownEnded becomes true after
        // 300 ticks and the repeat is cancelled.
        InvokeRepeating(nameof(CoolDownRoutine), 0f, 1f);
    }

    private void CoolDownRoutine()
    {
        CoolDownTimer++;
        if (CoolDownTimer == CoolDownEnd)
        {
            CoolDownEnded = true;
            CancelInvoke(nameof(CoolDownRoutine));
        }
    }

    private void Update()
    {
        for (int i = 0; i < Votes.Count; i++)
        {
            SurrenderData _data = Votes[i];
            if (_data.CooldownLeft > 0f)
            {
                _data.CooldownLeft -= Time.deltaTime;
                if (_data.CooldownLeft <= 0f)
                {
                    TeamHelper.GetCastle(i).EndSurrenderCooldown();
                }
                // The castle is told when the cooldown ends, and then shown the remaining time,
                // which can be zero or slightly negative on the last frame.
                TeamHelper.GetCastle(i).ShowCooldown(_data.CooldownLeft);
            }
        }
    }

    public SurrenderData StartVote(string playerId, int team)
    {
        // Starting a vote replaces the team's data, so earlier votes and any running cooldown
        // value are dropped. The starter counts as a surrender vote (Choice 1).
        Votes[team] = new SurrenderData();
        Votes[team].IsStarted = true;
        Votes[team].Team = team;
        PlayerVote _vote = new PlayerVote();
        _vote.PlayerId = playerId;
        _vote.Choice = 1;
        Votes[team].Votes.Add(_vote);

        Routines[team] = StartCoroutine(VoteRoutine(team));

        return Votes[team];
    }

    IEnumerator VoteRoutine(int team)
    {
        float duration;
        // A team with at most one player gets a quarter of the vote time, for example 15 instead
        // of 60.
        if (Object.FindObjectsOfType<Player>().Count(x => x.Team == team) > 1)
        {
            duration = Singleton<GameScenario>.Instance.Game.SurrenderVoteTime;
        }
        else
        {
            duration = Singleton<GameScenario>.Instance.Game.SurrenderVoteTime / 4;
        }

        // Each vote counts down its own time left, so both teams' votes may run at once.
        float timeLeft = duration;
        while (timeLeft > 0f)
        {
            timeLeft -= Time.deltaTime;
            TeamHelper.GetCastle(team).ShowSurrenderTimeLeft(timeLeft, duration);
            yield return null;
        }

        CheckResult(team);
    }

    void SetSurrenderAsFalse(int team)
    {
        Votes[team] = new SurrenderData();
        // The fresh data gets the full cooldown, which Update then counts down until
        // EndSurrenderCooldown is called.
        ResetCooldown(Votes[team]);
        Castle _castle = TeamHelper.GetCastle(team);
        _castle.ActivateSurrenderCooldown();
        _castle.CloseSurrenderVote(team);
    }

    void ResetCooldown(SurrenderData data)
    {
        data.CooldownLeft = Singleton<GameScenario>.Instance.Game.SurrenderCooldownTime;
    }

    public void Vote(Player player, int choice, System.Action<SurrenderData> onSuccess = null, System.Action<GameResponse> onError = null)
    {
        // The already-voted check runs before choice validation, so a repeat voter gets that error
        // even with an invalid choice. Choice 1 is surrender, 0 is defence.
        if (Votes[player.Team].Votes.Where(x => x.PlayerId == player.PlayerId).Count() > 0)
        {
            onError?.Invoke(GameResponse.Error("already voted"));
            return;
        }

        if (choice != 1 && choice != 0)
        {
            onError?.Invoke(GameResponse.Error("wrong choice"));
            return;
        }

        PlayerVote _vote = new PlayerVote();
        _vote.PlayerId = player.PlayerId;
        _vote.Choice = choice;

        Votes[player.Team].Votes.Add(_vote);

        onSuccess?.Invoke(Votes[player.Team]);
    }

    public void CheckResult(int team)
    {
        int surrenderCount = Votes[team].Votes.Where(x => x.Choice == 1).Count();
        // This uses integer division, so with 3 players required is 1: 2 surrender votes win, and
        // anything less (a defence vote or a silent teammate) refuses.
        int requiredCount = FindObjectsOfType<Player>().Count(x => x.Team == team) / 2;
        if (surrenderCount > requiredCount)
        {
            TeamHelper.GetCastle(team).OnDead();
        }
        else
        {
            SetSurrenderAsFalse(team);
        }
    }

    public bool CanSurrender(int team)
    {
        // Only a positive cooldown blocks, so zero or negative allows a new vote.
        if (Votes[team].CooldownLeft > 0f) return false;

        return true;
    }
}
