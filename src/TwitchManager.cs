/*
 * Holds two TwitchMessageParser children, one for each team index 0 and 1, and sends lookups,
 * connects and disconnects for a team to the matching child through static calls on the singleton
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using CI.HttpClient;
using Mirror;
using Newtonsoft.Json;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using HttpResponseMessage = CI.HttpClient.HttpResponseMessage;
using StringContent = CI.HttpClient.StringContent;

public class TwitchManager : Singleton<TwitchManager>
{
    public List<TwitchMessageParser> IrcList = new List<TwitchMessageParser>();

    public override void Awake()
    {
        base.Awake();

        // Child order sets the team: child 0 serves team 0 and child 1 serves team 1; GetChild
        // throws if fewer than two children exist.
        var firstIrc = transform.GetChild(0).GetComponent<TwitchMessageParser>();
        var secondIrc = transform.GetChild(1).GetComponent<TwitchMessageParser>();
        IrcList.Add(firstIrc);
        IrcList.Add(secondIrc);
    }

    public static TwitchMessageParser Get(int team)
    {
        // team is a list index, so only 0 and 1 are valid, and any other value throws
        // ArgumentOutOfRangeException.
        return Singleton<TwitchManager>.Instance.IrcList[team];
    }
    
    public static void ActivateTeamChannel(string steamId, int team, string bearer, string refreshToken, Action onSuccess, Action<GameResponse> onError)
    {
        Singleton<TwitchManager>.Instance.IrcList[team].Connect(steamId, team, bearer, refreshToken, () =>
        {
            onSuccess?.Invoke();
        }, e =>
        {
            onError?.Invoke(e);
        });
    }

    public static void DeactivateTeamChannel(int team)
    {
        Singleton<TwitchManager>.Instance.IrcList[team].Disconnect();
    }
}
