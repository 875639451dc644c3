/*
 * Keeps the rune list delivered by the LoadRune local event and the runes the player has selected,
 * keyed by ID. When runes arrive, the lobby UI loads the preset for the local player's type, so
 * CPlayerHelper's Player must already be set by then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CRuneHelper : Singleton<CRuneHelper>
{
    public List<RuneData> Runes;
    public List<RuneData> SelectedRunes = new List<RuneData>();
    void Start()
    {
        EventManager.SubscribeLocal<List<RuneData>>(LocalActionTypes.LoadRune, OnRunesLoaded);
    }

    void OnRunesLoaded(List<RuneData> data)
    {
        Runes = data;
        PlayerType pt = Singleton<CPlayerHelper>.Instance.Player.Type;
        Singleton<LobbyUIManager>.Instance.LoadPreset(pt);
        
    }

    public RuneData SelectRune(int id)
    {
        var rune = GetRune(id);
        if (rune != null)
        {
            // An ID that is already selected returns null, so each ID appears at most once in
            // SelectedRunes.
            if(SelectedRunes.Count(x=> x.ID == id) == 0){
                SelectedRunes.Add(rune);
                return rune;
            }
            else{
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    public void UnSelectRune(int id){
        var rune = GetRune(id);
        if(rune != null){
            if(SelectedRunes.Count(x => x.ID == id) != 0){
                // Removes the instance found in Runes, matched by reference.
                SelectedRunes.Remove(rune);
            }
        }
    }

    public static RuneData GetRune(int id)
    {
        return Singleton<CRuneHelper>.Instance.Runes.FirstOrDefault(x => x.ID == id);
    }
    public static void Clear()
    {
        Singleton<CRuneHelper>.Instance.SelectedRunes.Clear();
    }
}
