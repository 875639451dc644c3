/*
 * Runs one team's Twitch link on a TwitchIrc component: it checks a connect request, renews the
 * bearer, looks up the broadcaster, joins chat and then queues chatters who type !attack. Connect
 * keeps its callbacks in _onSuccess and _onError, which GetBroadcasterInfo and OnExceptionThrown
 * call later. Every Twitch API call goes first through RefreshToken, which swaps Irc.RefreshToken
 * for a new bearer and only then runs the request. ShowPoll creates a poll and keeps the reply in
 * PollData, and EndPoll sends that data back to close it. IsActivated, IsConnected and Connector
 * carry the link's state between these calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Battlehub.Dispatcher;
using CI.HttpClient;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;
using HttpClient = CI.HttpClient.HttpClient;
using HttpCompletionOption = CI.HttpClient.HttpCompletionOption;
using HttpResponseMessage = CI.HttpClient.HttpResponseMessage;
using StringContent = CI.HttpClient.StringContent;

public class TwitchMessageParser : MonoBehaviour
{
    public TwitchIrc Irc;
    public bool IsActivated = false;
    public bool IsConnected = false;
    /// <summary>
    /// The steamId of the player who connected first; once it is set, only that id can Connect, and
    /// nothing in this class clears it.
    /// </summary>
    public string Connector = "";
    /// <summary>
    /// Callbacks of the latest accepted Connect; _onError also receives a later Irc exception.
    /// </summary>
    private Action _onSuccess;
    private Action<GameResponse> _onError;
    /// <summary>
    /// The poll from the latest successful create, with its status already set to TERMINATED; it is
    /// null after a failed create.
    /// </summary>
    public TwitchPollData PollData;
    /// <summary>
    /// The team index, also used for the castle flag and for NickNameHelper.Status.
    /// </summary>
    public int Team;

    // Start is called before the first frame update
    void Start()
    {
        // Irc is fetched and its events are hooked here, so Connect must not run before Start.
        Irc = GetComponent<TwitchIrc>();
        Irc.OnChannelMessage += OnChannelMessage;
        Irc.OnUserLeft += OnUserLeft;
        Irc.OnUserJoined += OnUserJoined;
        Irc.OnServerMessage += OnServerMessage;
        Irc.OnExceptionThrown += OnExceptionThrown;
    }

    public void Connect(string steamId, int team, string bearer, string refreshToken, Action onSucces, Action<GameResponse> onError)
    {
        // IsActivated stays true until Disconnect or an Irc exception. IsConnected is set by
        // OnConnected and cleared by the same two.
        if (IsActivated)
        {
            onError?.Invoke(GameResponse.Error("Twitch already started"));
            return;
        }

        if (IsConnected)
        {
            onError?.Invoke(GameResponse.Error("Twitch already connected"));
            return;
        }

        if (GameNetworkManager.Instance.CurrentGame.GAME_TYPE == "Tutorial")
        {
            onError?.Invoke(GameResponse.Error("Twitch can not activate on tutorial"));
            return;
        }
        
        // An empty Connector accepts any player, and the same steamId may reconnect.
        if (!string.IsNullOrEmpty(Connector) && steamId != Connector)
        {
            onError?.Invoke(GameResponse.Error("Twitch already connected by another player"));
            return;
        }
        
        _onSuccess = onSucces;
        _onError = onError;
        
        Connector = steamId;
        IsActivated = true;

        Irc.Bearer = bearer;
        Irc.RefreshToken = refreshToken;
        // IsConnected is set only when Irc raises OnConnected, not when Connect returns.
        Irc.OnConnected += OnConnected;
        Irc.Team = team;
        Team = team;

        // The lookup waits for RefreshTokenRoutine's first yield, so Connect returns before any
        // network call is made.
        StartCoroutine("GetBroadcasterInfo");
    }

    private void OnConnected()
    {
        IsConnected = true;
        // Setting Status[Team] lets OnChannelMessage start queuing chat commands for this team.
        TeamHelper.GetCastle(Team).NetworkIsTwitchConnected = true;
        Singleton<NickNameHelper>.Instance.Status[Team] = true;
    }

    /// <summary>
    /// The whole lookup runs in RefreshToken's success callback, after the bearer has been renewed;
    /// the outer coroutine only yields once.
    /// </summary>
    IEnumerator GetBroadcasterInfo()
    {
        RefreshToken(() =>
        {
            string url = Irc.ApiUrl + "users";

            System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

            System.Net.Http.HttpRequestMessage message = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
            message.Headers.Add("Client-Id", Irc.ClientId);
            message.Headers.Add("Authorization", "Bearer " + Irc.Bearer);

            var response = client.SendAsync(message);

            // Result blocks the frame until the users request answers; on a 200, the first data
            // entry gives the broadcaster id and the login used as the channel.
            if ((int) response.Result.StatusCode == 200)
            {
                string responseBody = response.Result.Content.ReadAsStringAsync().Result;
                var userResult = JsonConvert.DeserializeObject<TwitchUserInfo>(responseBody);
                Irc.BroadcasterId = userResult.data[0].id;
                Irc.Channel = userResult.data[0].login;
                // The IRC password takes the form "oauth:" plus the token, so a bearer "abc"
                // becomes "oauth:abc".
                Irc.OauthToken = "oauth:" + Irc.Bearer;
                Irc.Connect();
                // _onSuccess fires as soon as Irc.Connect is called, before OnConnected has set
                // IsConnected.
                _onSuccess?.Invoke();
            }
            else
            {
                // A non-200 reply leaves IsActivated true, so any further Connect is refused until
                // Disconnect.
                _onError?.Invoke(GameResponse.Error("Can not get broadcaster id"));
            }
        }, e =>
        {
            _onError?.Invoke(e);
        });
        yield return null;
    }

    public void Disconnect()
    {
        // Only an active link is torn down; Connector and PollData keep their values.
        if (!IsActivated)
        {
            return;
        }

        IsActivated = false;
        IsConnected = false;

        Irc.Disconnect();
    }

    private void OnServerMessage(string message)
    {
    }

    private void OnChannelMessage(Irc.ChannelMessageEventArgs channelMessageArgs)
    {
        string message = channelMessageArgs.Message;
        // Only a message that equals "attack" once every "!" is removed counts, while Status[Team]
        // is true: "!attack" and "!!attack" pass, and "!attack now" does not.
        if (!message.StartsWith("!") || !Singleton<NickNameHelper>.Instance.Status[Team] ||
            message.Replace("!", "") != "attack")
        {
            return;
        }
        
        // The sender's name joins this team's queue in NickNameHelper.
        Singleton<NickNameHelper>.Instance.AddToQueue(Team, channelMessageArgs.From);
    }

    private void OnUserJoined(Irc.UserJoinedEventArgs userJoinedArgs)
    {
    }

    private void OnUserLeft(Irc.UserLeftEventArgs userLeftArgs)
    {
    }
    
    private void OnExceptionThrown(Exception exeption)
    {
        // Both flags are dropped and the Connect caller's _onError is told, so the same Connector
        // can connect again.
        IsConnected = false;
        IsActivated = false;
        _onError?.Invoke(GameResponse.Error("Twitch failed"));
    }
    
    public void ShowPoll(string title, int duration, Action onSuccess, Action<GameResponse> onError, params string[] options)
    {
        // While the link is inactive, the call returns without calling either callback.
        if (!IsActivated)
        {
            return;
        }
        
        // The request is built with the broadcaster id that GetBroadcasterInfo stored on Irc.
        var twitchPollRequest = TwitchPollRequest.Create(Irc.BroadcasterId, title, duration, options);
        ShowPollPost(twitchPollRequest, onSuccess, onError);
    }
    
    public void ShowPollPost(TwitchPollRequest pollRequest, Action onSuccess, Action<GameResponse> onError)
    {
        RefreshToken(() =>
        {
            // Normalize applies Unicode normalization form C to the JSON before it is sent.
            var jsonStr = JsonConvert.SerializeObject(pollRequest).Normalize();
                        
            // This HttpClient is CI.HttpClient's, set by the using alias; its headers apply to the
            // Post below.
            HttpClient client = new HttpClient();
                        
            client.Headers.Add("Accept", @"application/json");
            client.Headers.Add("Client-Id", Irc.ClientId);
            client.Headers.Add("Authorization", "Bearer " + Irc.Bearer);
                        
            var stringContent = new StringContent(jsonStr, Encoding.UTF8, "application/json");
                        
            // AllResponseContent calls back only once the whole body has arrived, so ReadAsString
            // sees the complete reply.
            client.Post(new
                Uri(Irc.ApiUrl + "polls"), stringContent, HttpCompletionOption.AllResponseContent,
                (HttpResponseMessage r) => {
                    if (r.IsSuccessStatusCode)
                    {
                        // The created poll (data[0] of the reply) is kept as the request that ends
                        // it in EndPollPost. A failed create clears PollData.
                        PollData = Newtonsoft.Json.Linq.JObject.Parse(r.ReadAsString())["data"][0].ToObject<TwitchPollData>();
                        // The status is set now so that EndPollPost can send PollData unchanged as
                        // its PATCH body.
                        PollData.status = "TERMINATED";
                        onSuccess?.Invoke();
                    }
                    else
                    {
                        PollData = null;
                        onError?.Invoke(GameResponse.Error("can not show poll"));
                    }
                }, null);
        }, e =>
        {
            onError?.Invoke(e);
        });
    }
    
    public void EndPoll(Action<TwitchPollResult> onSuccess, Action<GameResponse> onError)
    {
        if (!IsActivated)
        {
            return;
        }
        
        // PollData is sent as it is, so after a failed ShowPoll the request body comes from a null
        // object.
        EndPollPost(PollData, onSuccess, onError);
    }

    public void EndPollPost(TwitchPollData poll, Action<TwitchPollResult> onSuccess, Action<GameResponse> onError)
    {
        RefreshToken(() =>
        {
            var jsonStr = JsonConvert.SerializeObject(poll).Normalize();
                        
            HttpClient client = new HttpClient();
                        
            client.Headers.Add("Accept", @"application/json");
            client.Headers.Add("Client-Id", Irc.ClientId);
            client.Headers.Add("Authorization", "Bearer " + Irc.Bearer);
                        
            var stringContent = new StringContent(jsonStr, Encoding.UTF8, "application/json");

            // A PATCH to the same polls path, and a successful reply is parsed whole as a
            // TwitchPollResult.
            client.Patch(new
                Uri(Irc.ApiUrl + "polls"), stringContent, HttpCompletionOption.AllResponseContent,
                (HttpResponseMessage r) => {
                    if (r.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<TwitchPollResult>(r.ReadAsString());
                        onSuccess?.Invoke(result);
                    }
                    else
                    {
                        onError?.Invoke(GameResponse.Error("can not show poll"));
                    }
                }, null);
        }, e =>
        {
            onError?.Invoke(e);
        });
    }
    
    private void RefreshToken(Action onSuccess, Action<GameResponse> onError)
    {
        // Each API call renews the bearer first; onSuccess then runs inside that coroutine, on the
        // main thread.
        StartCoroutine(RefreshTokenRoutine(onSuccess, onError));
    }

    IEnumerator RefreshTokenRoutine(Action onSuccess, Action<GameResponse> onError)
    {
        // The first yield puts off the blocking request by one frame, so the caller returns first.
        yield return null ;
        
        string url = Irc.RefreshTokenUrl;
        // A refresh_token grant sends the client secret and Irc.RefreshToken in the query, and the
        // current bearer goes in the headers.
        url = url + "?client_id=" + Irc.ClientId + "&client_secret=" + Irc.ClientSecret +
                     "&grant_type=refresh_token" +
                     "&refresh_token=" + Irc.RefreshToken;
        
        HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);

        httpWebRequest.Method = "POST";
        httpWebRequest.Accept = "application/json";
        httpWebRequest.Headers["Client-Id"] = Irc.ClientId;
        httpWebRequest.Headers["Authorization"] = "Bearer " + Irc.Bearer;
        httpWebRequest.ContentType = "application/json";

        HttpWebResponse httpResponse;
        try
        {
            // GetResponse blocks the frame until the token endpoint answers.
            httpResponse = (HttpWebResponse) httpWebRequest.GetResponse();
        }
        catch (WebException e)
        {
            // An error status (an expired refresh token) comes with the exception and is read
            // below; an unreachable endpoint gives no response at all.
            httpResponse = (HttpWebResponse) e.Response;
            if (httpResponse == null)
            {
                onError?.Invoke(GameResponse.Error("can not retrive refresh token"));
                yield break;
            }
        }

        using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
        {
            var result = streamReader.ReadToEnd();
            // Only Irc.Bearer changes, and Irc.RefreshToken is reused as it is for the next
            // refresh.
            if ((int) httpResponse.StatusCode == 200)
            {
                var refreshTokenResult = JsonConvert.DeserializeObject<RefreshTokenResult>(result);
                Irc.Bearer = refreshTokenResult.access_token;
                onSuccess?.Invoke();
            }
            else
            {
                // Any status other than 200 gives the same error as an unreachable endpoint.
                onError?.Invoke(GameResponse.Error("can not retrive refresh token"));
            }
        }
        yield return null;
    }
}
