/*
 * Holds a capped pool of pending nicknames per team, keyed by a fresh GUID in a concurrent
 * dictionary. AddToQueue adds a name unless the team is over its cap and records in Status whether
 * the add succeeded. GetInQueue takes out one name for the team and returns it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NickNameHelper : Singleton<NickNameHelper>
{
    public ConcurrentDictionary<string, DummyNickName> NickNames;
    public List<bool> Status;
    public NickNameHelper()
    {
        NickNames = new ConcurrentDictionary<string, DummyNickName>();
        // Status has two slots, so only teams 0 and 1 can be passed to AddToQueue.
        Status = new List<bool> { false, false };
    }

    public void AddToQueue(int team, string nickName)
    {
        // The check is "more than 50", so a team holding 50 names still accepts one more: at 50
        // the add goes through (51 stored), and at 51 it is refused and Status becomes false.
        if (NickNames.Where(x => x.Value.Team == team).Count() > 50)
        {
            Status[team] = false;
            return;
        }

        Status[team] = true;
        DummyNickName _data = new DummyNickName();
        _data.Guid = System.Guid.NewGuid().ToString();
        _data.Team = team;
        _data.NickName = nickName;

        NickNames.TryAdd(_data.Guid, _data);
    }

    public string GetInQueue(int team)
    {
        // Dictionary enumeration order is not insertion order, so the returned name is any one of
        // the team's entries, not the oldest. With no entry, an empty string is returned.
        KeyValuePair<string, DummyNickName> _nickName = NickNames.FirstOrDefault(x => x.Value.Team == team);
        if (_nickName.Value != null)
        {
            string nickName = _nickName.Value.NickName;
            _ = NickNames.TryRemove(_nickName.Key, out _);
            return nickName;
        }
        return "";
    }
}
