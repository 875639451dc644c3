/*
 * Holds the rune definitions and the runes chosen per team, and turns those choices into stat
 * bonuses. Runes is replaced by the Runes or LoadRune events. Only the Runes event also rebuilds
 * the choices from each player's rune IDs. SelectRune turns a definition into a default XModifier
 * with one property set. The GetSum methods pick a team's modifiers whose target matches the
 * requested type and add up one property across them. The GetTotal methods swap a non-positive sum
 * for a neutral value.
 */
using Newtonsoft.Json;
using QFSW.QC;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Game;
public class RuneHelper : Singleton<RuneHelper>
{
    [SerializeField]
    public List<RuneData> Runes = new List<RuneData>();

    [SerializeField]
    public List<SelectedRunes> ChoosenRunes = new List<SelectedRunes>();
    public void Start()
    {
        EventManager.Subscribe<List<RuneData>>(ActionTypes.Runes, OnRunesRecieved);
        EventManager.Subscribe<List<RuneData>>(ActionTypes.LoadRune, OnRunesLoaded);
    }
    private void OnRunesLoaded(List<RuneData> data)
    {
        Runes = data;
    }
    private void OnRunesRecieved(List<RuneData> data)
    {
        Runes = data;
        // Each player's first two rune IDs become one selection for their team. These are added to
        // the earlier entries, not swapped in for them.
        foreach (var item in Singleton<TeamHelper>.Instance.Players)
        {
            if (item.Runes != null)
            {
                // A missing first or second ID is passed as -1, which SelectRune treats as no
                // rune.
                SelectRune(item.Team, item.Runes.Count > 0 ? item.Runes[0] : -1, item.Runes.Count > 1 ? item.Runes[1] : -1);
            }
        }
    }
    public void SelectRune(int team,int rune1,int rune2)
    {
        SelectedRunes selected = new SelectedRunes();
        selected.Team = team;
        selected.Rune1 = null;
        selected.Rune2 = null;

        RuneData tmpRunedata1 = null;
        RuneData tmpRunedata2 = null;
        // IDs of -1 or lower are not looked up at all. An unknown ID leaves its data null, so that
        // rune is skipped.
        if (rune1 > -1)
        {
            tmpRunedata1 = Runes.FirstOrDefault(x => x.ID == rune1);
        }
        if (rune2 > -1)
        {
            tmpRunedata2 = Runes.FirstOrDefault(x => x.ID == rune2);
        }
        if(tmpRunedata1 != null)
        {
            PlayerRune rune = new PlayerRune();
            rune.Object = GetRune(rune1).OBJECT;
            rune.Modifier = new XModifier();
            // Serializes a default XModifier into a name-to-value dictionary, overwrites the entry
            // named by OBJECT_VARIABLE with VALUE, and turns it back into an XModifier. For
            // example, a definition naming property P with VALUE 0.2 yields a modifier with P at
            // 0.2 and every other field at its default.
            Dictionary<string, object> myData = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(rune.Modifier));
            myData[tmpRunedata1.OBJECT_VARIABLE] = tmpRunedata1.VALUE;
            string mergedJson = JsonConvert.SerializeObject(myData);
            rune.Modifier = JsonConvert.DeserializeObject<XModifier>(mergedJson);
            selected.Rune1 = rune;
        }
        if (tmpRunedata2 != null)
        {
            PlayerRune rune = new PlayerRune();
            rune.Object = GetRune(rune2).OBJECT;
            rune.Modifier = new XModifier();
            Dictionary<string, object> myData2 = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(rune.Modifier));
            myData2[tmpRunedata2.OBJECT_VARIABLE] = tmpRunedata2.VALUE;
            string mergedJson2 = JsonConvert.SerializeObject(myData2);
            rune.Modifier = JsonConvert.DeserializeObject<XModifier>(mergedJson2);
            selected.Rune2 = rune;
        }
      

        // A selection is stored only if at least one of its runes was found.
        if (tmpRunedata1 != null || tmpRunedata2 != null)
        {
            ChoosenRunes.Add(selected);
        }
    }
    public RuneData GetRune(int id)
    {
        return Runes.FirstOrDefault(x => x.ID == id);
    }
    /// <summary>
    /// GetProperty returns null for an unknown name, so the GetValue call then throws
    /// NullReferenceException.
    /// </summary>
    public static object GetPropValue(object src, string propName)
    {
        return src.GetType().GetProperty(propName).GetValue(src, null);
    }


    /// <summary>
    /// When the sum is zero or negative, returns 1 for a multiplier and 0 for an additive bonus.
    /// For example, a sum of -0.1 with IsMuiltiplier becomes 1.
    /// </summary>
    public float GetTotalForObjects(int team,ObjectProperty key, XItemTypes type, bool IsMuiltiplier)
    {
        float currentValue = GetSumForObjects(team, key, type.ToString());
        if (currentValue > 0)
        {
            return currentValue;
        }
        return IsMuiltiplier ? 1 : 0;

    }
    public float GetSumForObjects(int team, ObjectProperty key, string type)
    {
        IEnumerable<SelectedRunes> filteredList = ChoosenRunes.Where(x => x.Team == team);
        // A rune applies if its target equals the type, contains the type as a substring, or is
        // "AllObjects".
        IEnumerable<XModifier> rune1Modifiers = filteredList.Where(x => x.Rune1 != null && x.Rune1.Object != null && (x.Rune1.Object == type || x.Rune1.Object.Contains(type) || x.Rune1.Object == "AllObjects")).Select(x => x.Rune1.Modifier);
        IEnumerable<XModifier> rune2Modifiers = filteredList.Where(x => x.Rune2 != null && x.Rune2.Object != null && (x.Rune2.Object == type || x.Rune2.Object.Contains(type) || x.Rune2.Object == "AllObjects")).Select(x => x.Rune2.Modifier);
        List<XModifier> runesForType = new List<XModifier>();
        runesForType.AddRange(rune1Modifiers);
        runesForType.AddRange(rune2Modifiers);

        // Each modifier becomes a dictionary of floats, and the entry named by key is added up. An
        // empty list gives 0. A modifier without that entry makes the dictionary indexer throw
        // KeyNotFoundException.
        return JsonConvert.DeserializeObject<List<Dictionary<string, float>>>(JsonConvert.SerializeObject(runesForType)).Sum(x => x[key.ToString()]);
    }



    public float GetTotalForMinions(int team, ObjectProperty key, XItemTypes type, bool IsMuiltiplier)
    {
        float currentValue = GetSumForMinions(team, key, type.ToString());
        if (currentValue > 0)
        {
            return currentValue;
        }
        return IsMuiltiplier ? 1 : 0;
    }
    public float GetSumForMinions(int team, ObjectProperty key, string type)
    {
        IEnumerable<SelectedRunes> filteredList =  ChoosenRunes.Where(x => x.Team == team);
        // Same matching as for objects, but the catch-all target here is "AllMinions".
        IEnumerable<XModifier> rune1Modifiers = filteredList.Where(x => x.Rune1 != null && (x.Rune1.Object == type || x.Rune1.Object.Contains(type) || x.Rune1.Object == "AllMinions")).Select(x => x.Rune1.Modifier);
        IEnumerable<XModifier> rune2Modifiers = filteredList.Where(x => x.Rune2 != null && (x.Rune2.Object == type || x.Rune2.Object.Contains(type) || x.Rune2.Object == "AllMinions")).Select(x => x.Rune2.Modifier);

        List<XModifier> runesForType = new List<XModifier>();
        runesForType.AddRange(rune1Modifiers);
        runesForType.AddRange(rune2Modifiers);

        return JsonConvert.DeserializeObject<List<Dictionary<string, float>>>(JsonConvert.SerializeObject(runesForType)).Sum(x => x[key.ToString()]);
    }


    public float GetTotalForPlayers(int team, ObjectProperty key,XItemTypes type, bool IsMuiltiplier)
    {
        float currentValue = GetSumForPlayers(team, key, type.ToString());
        if (currentValue > 0)
        {
            return currentValue;
        }
        return IsMuiltiplier ? 1 : 0;

    }
    /// <summary>
    /// Same as the XItemTypes overload, for callers that already have the type name as a string.
    /// </summary>
    public float GetTotalForPlayers(int team, ObjectProperty key, string type, bool IsMuiltiplier)
    {
        float currentValue = GetSumForPlayers(team, key, type.ToString());
        if (currentValue > 0)
        {
            return currentValue;
        }
        return IsMuiltiplier ? 1 : 0;

    }
    public float GetSumForPlayers(int team, ObjectProperty key, string type)
    {
        IEnumerable<SelectedRunes> filteredList = ChoosenRunes.Where(x => x.Team == team);
        // The catch-all target for player bonuses is "Players".
        IEnumerable<XModifier> rune1Modifiers = filteredList.Where(x => x.Rune1 != null && (x.Rune1.Object == type || x.Rune1.Object.Contains(type) || x.Rune1.Object == "Players")).Select(x => x.Rune1.Modifier);
        IEnumerable<XModifier> rune2Modifiers = filteredList.Where(x => x.Rune2 != null && (x.Rune2.Object == type || x.Rune2.Object.Contains(type) || x.Rune2.Object == "Players")).Select(x => x.Rune2.Modifier);
        List<XModifier> runesForType = new List<XModifier>();
        runesForType.AddRange(rune1Modifiers);
        runesForType.AddRange(rune2Modifiers);

        return JsonConvert.DeserializeObject<List<Dictionary<string, float>>>(JsonConvert.SerializeObject(runesForType)).Sum(x => x[key.ToString()]);
    }

}
