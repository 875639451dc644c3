/*
 * Loads decision gates from the web API and splits them per level into a two-option pair for each
 * of two teams. On a timer for each entry of GateLevels, it shows the current pair at each team's
 * castle and, where a Twitch connection is active, opens a poll. The poll winner, or a random
 * option on a tie, an error or no choice by the gate timeout, goes to ChooseDesicionGate. That
 * method consumes the pair, records a PlayerGate whose modifier holds the gate's value, and
 * applies it to matching castle objects, players, castles or commanders; timed gates are later
 * undone with the inverse formula. The GetTotal and GetSum methods sum a team's active modifiers
 * for one property.
 */
using Newtonsoft.Json;
using QFSW.QC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TwitchChatConnect.Client.Data;
using UnityEngine;

public class DesicionGatesHelper : Singleton<DesicionGatesHelper>
{
    [SerializeField]
    public List<DesicionGate> Team1Gates = new List<DesicionGate>();
    [SerializeField]
    public List<DesicionGate> Team2Gates = new List<DesicionGate>();
    [SerializeField]
    public Dictionary<int, List<DesicionGate>> CurrentGates = new Dictionary<int, List<DesicionGate>>();

    /// <summary>
    /// Active chosen gates. The sum methods read them, and DeactivateDesicionGate removes them when
    /// they expire.
    /// </summary>
    public List<PlayerGate> SelectedGates = new List<PlayerGate>();

    /// <summary>
    /// Each entry is a delay in seconds measured from StartGateControl, because every coroutine
    /// starts at once. The values are offsets, not gaps: [60, 120] shows a pair at 60 s and another
    /// at 120 s.
    /// </summary>
    public List<int> GateLevels = new List<int>();
    /// <summary>
    /// Starts at 0 and rises by one each time a delay elapses, so the first pair shown is LEVEL_1.
    /// </summary>
    public int _currentLevel;

    /// <summary>
    /// Seconds a pair stays open. The Twitch poll runs 5 s less (15 s), so its result can be
    /// applied before the fallback at 20 s.
    /// </summary>
    private float _gateTimeout = 20;

    public void Init()
    {
        // In the tutorial no gates are loaded, so no timers start and no gates appear.
        if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "Tutorial")
            return;


        // The subscription is made before the request, so the response reaches
        // OnDesicionGatesRecieved.
        EventManager.Subscribe<List<DesicionGate>>(ActionTypes.GetDesicionGates, OnDesicionGatesRecieved);

        var parameters = new Dictionary<string, object>();

        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.GetDesicionGates, parameters, true));
    }

    public void OnDesicionGatesRecieved( List<DesicionGate> gates )
    {
        // Levels 1 to 5 only. Of each level's rows, the first two go to team 0 and the last two to
        // team 1, so with exactly four rows per level the teams get different pairs; with two rows
        // both teams get the same pair, team 1 as copies of its own.
        for(int level = 1; level < 6; level++)
        {
            List<DesicionGate> team1 = gates.Where(x => x.LEVEL == ("LEVEL_" + level)).Take(2).ToList();
            // The JSON round trip gives team 1 separate objects, so the Team and Choosen values
            // set later never change team 0's entries.
            List<DesicionGate> team2 = gates.Where(x => x.LEVEL == ("LEVEL_" + level)).TakeLast(2).Select(x => JsonConvert.DeserializeObject<DesicionGate>(JsonConvert.SerializeObject(x))).ToList();

            foreach (DesicionGate gate in team1)
            {
                gate.Team = 0;
            }

            foreach (DesicionGate gate in team2)
            {
                gate.Team = 1;
            }

            // Appending in level order keeps each list as pairs for level 1 to 5. The front two
            // entries are always the next pair to be shown and consumed.
            this.Team1Gates.AddRange(team1);
            this.Team2Gates.AddRange(team2);
        }

        // Timers start only once the gate data has arrived.
        StartGateControl();
    }

    public void StartGateControl()
    {
        for(int i = 0; i < GateLevels.Count; i++)
        {
            StartCoroutine(ExecuteGates(i));
        }
    }

    IEnumerator ExecuteGates(int level)
    {
        var gateTime = GateLevels[level];
        yield return new WaitForSeconds(gateTime);
        _currentLevel++;
        GetGatesByLevel();
    }


    private void GetGatesByLevel()
    {
        // Clearing first is needed because Dictionary.Add throws when a key already exists.
        this.CurrentGates.Clear();

        var castle1 = TeamHelper.GetCastle(0);
        var castle2 = TeamHelper.GetCastle(1);

        // These are the same objects as in the team lists, so Choosen set in ChooseDesicionGate
        // shows up here as well.
        var team1 = this.Team1Gates.Take(2).ToList();
        var team2 = this.Team2Gates.Take(2).ToList();


        //Set Desicion gate model

        this.CurrentGates.Add(0, team1);
        this.CurrentGates.Add(1,team2);

        castle1.ShowDesicionGate(0, team1);
        castle2.ShowDesicionGate(1, team2);


        //Send poll Twitch
        for (int i = 0; i < 2; i++)
        {
            var twitch = TwitchManager.Get(i);
            if (twitch.IsActivated && twitch.IsConnected)
            {
                // The poll lasts 15 s with two answers. CheckTwitchResult maps F1 to option 0 and
                // F2 to option 1.
                twitch.ShowPoll("Give your decision", Convert.ToInt32(_gateTimeout - 5) , () => { },
                    ( error ) => { }, new string[] { "F1", "F2" });
            }
        }


        // Both timers start together: the poll result is read at 15 s and the no-choice fallback
        // runs at 20 s.
        StartCoroutine(TimeoutGateRoutine());
        StartCoroutine(TimeoutTwitchPoll());
    }

    IEnumerator TimeoutTwitchPoll()
    {
        yield return new WaitForSeconds(_gateTimeout-5);
        for (int i = 0; i < 2; i++)
        {
            var twitch = TwitchManager.Get(i);
            // Connection state is checked again at closing time, so a team that disconnected gets
            // no poll result and is left to the 20 s fallback.
            if (twitch.IsActivated && twitch.IsConnected)
            {
                CheckTwitchResult(i);
            }
        }
    }



    void CheckTwitchResult( int team )
    {
        TwitchMessageParser twitch = TwitchManager.Get(team);

        // Compares the votes of the first two choices. For example, 3 votes against 5 picks option
        // 1. A tie or a failed request picks at random.
        twitch.EndPollPost(twitch.PollData, ( result ) => {
            var ch0 = result.data[0].choices[0].votes;
            var ch1 = result.data[0].choices[1].votes;

            if(ch0 == ch1)
            {
                ChooseRandom(team);
            }
            else if( ch0 > ch1)
            {
                ChooseDesicionGate(team, 0);
            }
            else if(ch0 < ch1)
            {
                ChooseDesicionGate(team, 1);

            }
        }, ( error ) => {
            ChooseRandom(team);
        });
    }

    void ChooseRandom( int team )
    {
        var gates = this.CurrentGates[team];
        // The int overload excludes the upper bound, so this yields 0 or 1.
        var random = UnityEngine.Random.Range(0, 2);
        var gate = gates[random];
        // If the gate drawn is already chosen, nothing happens here, and the 20 s fallback does
        // not act either because it sees a chosen gate.
        if (!gate.Choosen)
        {
            ChooseDesicionGate(team, random);
        }
    }


    IEnumerator TimeoutGateRoutine()
    {
        yield return new WaitForSeconds(_gateTimeout);

        for (int i = 0; i < 2; i++)
        {
            // A pair with a chosen gate is skipped. Only a team with no choice by 20 s gets a
            // random one.
            var total = this.CurrentGates[i].Where(x => x.Choosen).Count();
            
          
            if(total == 0)
            {
                var random = UnityEngine.Random.Range(0, 2);
                ChooseDesicionGate(i, random);
            }
        }

      

    }

    /// <summary>
    /// Filters a copy of the team's list to the current level's first two gates, then removes the
    /// front pair from the real list so the next level's pair moves up. The option argument indexes
    /// the pair (0 or 1). If no gate matches the level, it returns without calling success or
    /// error.
    /// </summary>
    public void ChooseDesicionGate(int team ,int option, Action success = null, Action<GameResponse> error = null)
    {
        DesicionGate selectedGate = null;

        var gates = new List<DesicionGate>();

        if (team == 0)
            gates = this.Team1Gates.ToList();
        else if (team == 1)
            gates = this.Team2Gates.ToList();


        // The copy holds the same gate objects, so marking one as chosen also marks it in
        // CurrentGates.
        var selectedGates = gates.Where(x => x.LEVEL == ("LEVEL_" + _currentLevel)).Take(2).ToList();

        var castle = TeamHelper.GetCastle(team);

        //Clean other gate
        if (selectedGates.Count == 0)
            return;

        if (team == 0)
        {
            this.Team1Gates.RemoveRange(0, 2);
        }
        else if( team == 1)
        {
            this.Team2Gates.RemoveRange(0, 2);
        }

        selectedGate = selectedGates[option];

        if(selectedGate != null && !selectedGate.Choosen)
        {
            selectedGate.Choosen = true;
            var playerGate = new PlayerGate();
            playerGate.Guid = Guid.NewGuid().ToString();

            playerGate.Team = team;
            playerGate.Id = selectedGate.ID;
            playerGate.Level = "LEVEL_" + _currentLevel;
            playerGate.Variable = selectedGate.OBJECT_VARIABLE;
            playerGate.Object = selectedGate.OBJECT;
            playerGate.Category = selectedGate.CATEGORY;
            playerGate.Modifier = new XModifier();

            // The modifier is built by turning an empty XModifier into a dictionary, setting only
            // the field named by Variable and converting it back. For example, Variable "Capacity"
            // with VALUE 2 yields Capacity 2 and defaults elsewhere.
            var tmp = JsonConvert.DeserializeObject<Dictionary<string,object>>(JsonConvert.SerializeObject(playerGate.Modifier));

            tmp[playerGate.Variable] = selectedGate.VALUE;


            var tmpModifierJson = JsonConvert.SerializeObject(tmp);

            

            playerGate.Modifier = JsonConvert.DeserializeObject<XModifier>(tmpModifierJson);

            SelectedGates.Add(playerGate);

            // TIME is in minutes (DestroyDesicionGate multiplies by 60). Zero or less makes the
            // gate permanent.
            if ( selectedGate.TIME > 0)
                StartCoroutine(DestroyDesicionGate(selectedGate.TIME , playerGate.Guid));


            //Send model
            var xGate = JsonConvert.SerializeObject(playerGate);
            // The castle receives the PlayerGate as JSON together with the option index.
            castle.ActivateDesicionGate(team, xGate, option);

            //Activate effects
            ActivateDesicionGate(team, playerGate);

            success?.Invoke();
        }
        else
        {
            
            error?.Invoke(GameResponse.Error("can not choose desicion gate"));
        }
       

     
    }

    IEnumerator DestroyDesicionGate( float time ,string guid)
    {
        // Minutes to seconds: TIME 2 waits 120 s.
        yield return new WaitForSeconds(time*60);

        // The lookup by Guid skips gates already removed from SelectedGates.
        if(SelectedGates.Where(x => x.Guid == guid).Count() > 0)
        {
            var gate = SelectedGates.Where(x => x.Guid == guid).FirstOrDefault();

            DeactivateDesicionGate(gate.Team, gate);

            var castle = TeamHelper.GetCastle(gate.Team);

            castle.DeActivateDesicionGate(castle.Team, guid);

        }
      

    }

    /// <summary>
    /// Dispatches on the category string. InteractionTime is multiplied and Capacity is added. Move
    /// speed, health and power-up are multiplied, with a zero modifier treated as 1 so an unset
    /// field changes nothing. For example, MoveSpeed 1.5 turns a speed of 4 into 6.
    /// </summary>
    void ActivateDesicionGate( int team, PlayerGate gate  )
    {
        if(gate.Category == "CastleObject")
        {
            var castleObjects = FindObjectsOfType<CastleObject>().Where(x => x.Team == team && x.ObjectKey == gate.Object).ToList();

           
            foreach (var co in castleObjects)
            {
                if(gate.Variable == "InteractionTime")
                {
                    co.NetworkInteractionTime = co.InteractionTime * gate.Modifier.InteractionTime;
                }
                else if(gate.Variable == "Capacity")
                {
                    co.NetworkCapacity = co.Capacity + Convert.ToInt32(gate.Modifier.Capacity);
                }
            }
        }
        else if(gate.Category == "Players")
        {
            var players = FindObjectsOfType<Player>().Where(x => x.Team == team).ToList();


            foreach (var p in players)
            {
                p.NetworkMoveSpeed = p.MoveSpeed * (gate.Modifier.MoveSpeed == 0? 1 : gate.Modifier.MoveSpeed);
            }

        }
        else if( gate.Category == "Castle")
        {
            var castles = FindObjectsOfType<Castle>().Where(x => x.Team == team).ToList();

            foreach (var c in castles)
            {
                c.NetworkMaxHealth = c.MaxHealth * (gate.Modifier.Health == 0 ? 1 : gate.Modifier.Health);
                c.NetworkHealth = c.Health * (gate.Modifier.Health == 0 ? 1 : gate.Modifier.Health); ;

            }

        }
        else if( gate.Category == "Commander")
        {
            var players = FindObjectsOfType<Player>().Where(x => x.Team == team && x.Type == PlayerType.Commander).ToList();


            foreach (var p in players)
            {
                p.NetworkHealth = p.Health * (gate.Modifier.Health == 0? 1:gate.Modifier.Health);
                p.NetworkPowerUp = p.PowerUp * (gate.Modifier.PowerUp == 0 ? 1 : gate.Modifier.PowerUp);
            }
        }
    }

    /// <summary>
    /// Applies the inverse of each formula in ActivateDesicionGate: division for factors and
    /// subtraction for Capacity. It then drops the gate from SelectedGates so the sums no longer
    /// count it.
    /// </summary>
    public void DeactivateDesicionGate(int team, PlayerGate gate)
    {
        //Deactivate effects
        if (gate.Category == "CastleObject")
        {
            var castleObjects = FindObjectsOfType<CastleObject>().Where(x => x.Team == team && x.ObjectKey == gate.Object).ToList();

            foreach (var co in castleObjects)
            {
                if (gate.Variable == "InteractionTime")
                    co.NetworkInteractionTime = co.InteractionTime / gate.Modifier.InteractionTime;
                else if (gate.Variable == "Capacity")
                    co.NetworkCapacity = co.Capacity - Convert.ToInt32(gate.Modifier.Capacity);
            }
        }
        else if (gate.Category == "Players")
        {
            var players = FindObjectsOfType<Player>().Where(x => x.Team == team).ToList();

            foreach (var p in players)
            { 
                p.NetworkMoveSpeed = p.MoveSpeed / (gate.Modifier.MoveSpeed == 0 ? 1 : gate.Modifier.MoveSpeed);
            }

        }
        else if (gate.Category == "Castle")
        {
            var castles = FindObjectsOfType<Castle>().Where(x => x.Team == team).ToList();

            foreach (var c in castles)
            {
                c.NetworkMaxHealth = c.MaxHealth / (gate.Modifier.Health == 0 ? 1 : gate.Modifier.Health);
                c.NetworkHealth = c.Health / (gate.Modifier.Health == 0 ? 1 : gate.Modifier.Health); ;
            }

        }
        else if (gate.Category == "Commander")
        {
            var players = FindObjectsOfType<Player>().Where(x => x.Team == team && x.Type == PlayerType.Commander).ToList();

            foreach (var p in players)
            {
                p.NetworkHealth = p.Health / (gate.Modifier.Health == 0 ? 1 : gate.Modifier.Health);
                p.NetworkPowerUp = p.PowerUp / (gate.Modifier.PowerUp == 0 ? 1 : gate.Modifier.PowerUp);
            }
        }

        SelectedGates.Remove(gate);
    }


    /// <summary>
    /// Returns the second gate of the team's current pair, or null before any pair is shown. When
    /// entries exist, only keys 0 and 1 are present.
    /// </summary>
    public DesicionGate GetCurrentDesicionGate( int team)
    {
        if(this.CurrentGates.Count > 0)
        {
            return this.CurrentGates[team].Last();
        }

        return null;

    }

    /// <summary>
    /// Returns the sum when it is positive. Otherwise it returns the neutral value: 1 for a
    /// multiplier, 0 for an addend. With no matching gates the sum is 0, so a multiplier reads 1.
    /// </summary>
    public float GetTotalForObjects( int team, ObjectProperty key , XItemTypes type, bool IsMuiltiplier)
    {
        var result = GetSumForObjects(team, key, type.ToString());
        return result > 0? result : IsMuiltiplier ? 1 : 0;
    }

    /// <summary>
    /// Matches the team's gates whose Object equals or contains the type name, or is "AllObjects".
    /// </summary>
    public float GetSumForObjects( int team, ObjectProperty key, string type )
    {
       var modifiers =  from x in this.SelectedGates
              where x.Team == team
              where x.Object == type || x.Object.Contains(type) || x.Object == "AllObjects"
              select x.Modifier;

        var modList = new List<XModifier>();

        modList.AddRange(modifiers);

        // Each modifier becomes a name-to-float dictionary and the field named by key is summed.
        // The key must name an XModifier field. Two gates with 1.5 and 0.5 give 2, and an empty
        // list gives 0.
        var total = JsonConvert.DeserializeObject<List<Dictionary<string, float>>>(JsonConvert.SerializeObject(modList)).Sum(x => x[key.ToString()]);

        return total;
    }


    public float GetTotalForMinions(int team, ObjectProperty key, XItemTypes type, bool IsMuiltiplier)
    {
        var result = GetSumForMinions(team, key, type.ToString());
        return result > 0 ? result : IsMuiltiplier ? 1 : 0;
    }

    public float GetSumForMinions(int team, ObjectProperty key, string type)
    {
        // Same sum as GetSumForObjects, but the catch-all object name is "AllMinions".
        var modifiers = from x in this.SelectedGates
                        where x.Team == team
                        where x.Object == type || x.Object.Contains(type) || x.Object == "AllMinions"
                        select x.Modifier;

        var modList = new List<XModifier>();

        modList.AddRange(modifiers);

        var total = JsonConvert.DeserializeObject<List<Dictionary<string, float>>>(JsonConvert.SerializeObject(modList)).Sum(x => x[key.ToString()]);

        return total;
    }

    public float GetTotalForPlayers(int team, ObjectProperty key, XItemTypes type, bool IsMuiltiplier)
    {
        var result = GetSumForPlayers(team, key, type.ToString());
        return result > 0 ? result : IsMuiltiplier ? 1 : 0;
    }

    /// <summary>
    /// Overload taking the type as a plain string instead of an XItemTypes value.
    /// </summary>
    public float GetTotalForPlayers(int team, ObjectProperty key, string type, bool IsMuiltiplier)
    {
        var result = GetSumForPlayers(team, key, type);
        return result > 0 ? result : IsMuiltiplier ? 1 : 0;
    }


    public float GetSumForPlayers(int team, ObjectProperty key, string type)
    {
        // The catch-all object name here is "Players".
        var modifiers = from x in this.SelectedGates
                        where x.Team == team
                        where x.Object == type || x.Object.Contains(type) || x.Object == "Players"
                        select x.Modifier;

        var modList = new List<XModifier>();

        modList.AddRange(modifiers);

        var total = JsonConvert.DeserializeObject<List<Dictionary<string, float>>>(JsonConvert.SerializeObject(modList)).Sum(x => x[key.ToString()]);

        return total;
    }


}
