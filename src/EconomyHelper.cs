/*
 * Keeps one coin balance per team, set in Init from the game scenario's initial coin or tutorial
 * coin, so Init must run before any other call. Buying, spending, selling and a repeating passive
 * income change the balance, and every change goes through AddCoin or RemoveCoin, which copy the
 * balance to the team's castle. Buy, Spend and Sell also copy it to each player of the team.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EconomyHelper : Singleton<EconomyHelper>
{
    public List<TeamEconomy> Economy;
    public void Init()
    {
        Economy = new List<TeamEconomy>();
        // The list index equals the team number, which is what Economy[team] relies on.
        for (int i = 0; i < Singleton<SettingsHelper>.Instance.TeamCount; i++)
        {
            TeamEconomy eco = new TeamEconomy();
            eco.Team = i;

            if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "Tutorial")
                eco.Coin = Singleton<GameScenario>.Instance.Game.TutorialInitialCoin;
            else
                eco.Coin = Singleton<GameScenario>.Instance.Game.InitialCoin;

            Economy.Add(eco);
        }
    }
    public void StartPassiveIncome()
    {
        for (int i = 0; i < Singleton<SettingsHelper>.Instance.TeamCount; i++)
        {
            StartCoroutine(PassiveIncome(i));
        }
    }

    public bool Buy(int team,XItemTypes type)
    {
        var item = GameScenario.GetObjectDecleration(type, team);
        
        // Only the first upgrade level's price counts. The int cast truncates it, for example 12.7
        // is charged as 12.
        var price = item.Upgrades[0].Price;

        
        if ((Economy[team].Coin) >= item.Upgrades[0].Price)
        {     
            RemoveCoin(team, (int)price);
            SetPlayersCoin(team);
            return true;
        }

        return false;
        
    }

    public bool CheckBalance( int team, float cost)
    {
        if((Economy[team].Coin) >= cost)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool Spend(int team, float cost)
    {
        
        if ((Economy[team].Coin) >= cost)
        {
            RemoveCoin(team, (int)cost);
            SetPlayersCoin(team);
            return true;
        }

        return false;
    }

    public void Sell(int team,CastleObject co)
    {
        var item = GameScenario.GetObjectDecleration(co.Type, team);
        // The refund is the first upgrade price times SellMultiplier, for example 100 × 0.5 = 50.
        var price = item.Upgrades[0].Price * item.SellMultiplier;


        AddCoin(team,(int)price);
        SetPlayersCoin(team);
    }

    private void SetPlayersCoin(int team)
    {
        foreach (var player in TeamHelper.GetPlayers(team))
        {
            player.NetworkCoin = Economy[team].Coin;
        }
    }

    public int GetTeamsCoin(int team)
    {
        // Looks the team up by its Team field rather than by index.
        return (int)Economy.Where(x => x.Team == team).FirstOrDefault().Coin;
    }

    IEnumerator PassiveIncome(int team)
    {
        // Amount and period are read again each cycle. Realtime waiting ignores the time scale,
        // and the coroutine restarts itself without end.
        var amount = GameScenario.GetIncome(team);
        float period = Singleton<GameScenario>.Instance.Game.PassiveIncomePeriod;
        yield return new WaitForSecondsRealtime(period);

        AddCoin(team, amount);
        StartCoroutine(PassiveIncome(team));
    }
    public void AddCoin(int team, int amount)
    {
        Economy[team].Coin += amount;

        var castle = TeamHelper.GetCastle(team);

        if(castle != null)
        {
            castle.NetworkCoin = (int)Economy[team].Coin;
        }

    
    }

    public void RemoveCoin(int team, int amount)
    {
        // No balance check is made here. Buy and Spend check before calling.
        Economy[team].Coin -= amount;

        var castle = TeamHelper.GetCastle(team);
        if(castle != null)
        {
            castle.NetworkCoin = (int)Economy[team].Coin;
        }
 
    }
}
