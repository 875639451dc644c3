/*
 * Signs a user in to Twitch with the OAuth authorization-code flow inside an embedded browser, and
 * can check a saved token. OpenConnectUrl builds the authorize URL with a random state, starts an
 * HttpListener on the redirect URL and shows the browser panel. The redirect after sign-in reaches
 * IncomingHttpRequest, which checks the state, trades the code for tokens through GetTokenFromCode
 * and answers the browser with a fixed HTML page. The tokens go to CPlayerHelper's Twitch data and
 * to PlayerPrefs. CheckConnected separately asks the users endpoint whether a token still works,
 * from a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using ZenFulcrum.EmbeddedBrowser;

public class TwitchConnector : Singleton<TwitchConnector>
{
    /// <summary>
    /// Performs the code-for-token POST; its TwitchClientId is set just before each call.
    /// </summary>
    [SerializeField] private TwitchApiCallHelper twitchApiCallHelper;
    [SerializeField] private string twitchAuthUrl = "https://id.twitch.tv/oauth2/authorize";
    [SerializeField] private string twitchTokenUrl = "https://id.twitch.tv/oauth2/token";
    [SerializeField] private string twitchUsersUrl = "https://api.twitch.tv/helix/users";
    /// <summary>
    /// Serves as both the redirect_uri sent to Twitch and the HttpListener prefix, and an
    /// HttpListener prefix must end with a forward slash.
    /// </summary>
    [SerializeField] private string twitchRedirectUrl = "http://localhost/ff/";

    public GameObject TwitchPanel;
    public Browser TwitchBrowser;
    /// <summary>
    /// Cleared on every redirect request and set only after a successful exchange.
    /// </summary>
    public bool TwitchConnected = false;

    /// <summary>
    /// The state of the latest OpenConnectUrl; a redirect carrying any other state is not
    /// exchanged.
    /// </summary>
    private string _twitchAuthStateVerify;
    /// <summary>
    /// Holds the access token from the latest successful exchange.
    /// </summary>
    private string _authToken;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OpenConnectUrl()
    {
        // The scopes are joined with "+", which reads as a space in a query string, the separator
        // OAuth uses between scopes.
        string[] scope = new string[]
        {
            "user:read:email",
            "chat:edit",
            "chat:read",
            "channel:read:redemptions",
            "channel_subscriptions",
            "user:read:broadcast",
            "user:edit:broadcast",
            "channel:manage:redemptions",
            "channel:manage:polls"
        };
        // 16 random bytes give a 32-character lowercase hex state: BitConverter yields "AB-01-…",
        // and removing the dashes and lowering the case gives "ab01…".
        byte[] stateBytes = new byte[16];
        using (var rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(stateBytes);
        }
        _twitchAuthStateVerify = BitConverter.ToString(stateBytes).Replace("-", "").ToLowerInvariant();
        // response_type=code asks for an authorization code, which GetTokenFromCode later trades
        // for tokens; only the redirect URL is escaped here.
        string queryString = "client_id=" + Singleton<CPlayerHelper>.Instance.Twitch.ClientId + "&redirect_uri=" + UnityWebRequest.EscapeURL(twitchRedirectUrl) +
                             "&state=" + _twitchAuthStateVerify + "&response_type=code" +
                             "&scope=" + string.Join("+", scope);
        // The listener is started before the page loads, so the redirect after sign-in finds it
        // waiting.
        StartLocalWebserver();
        TwitchPanel.SetActive(true);
        TwitchBrowser.LoadURL(twitchAuthUrl + "?" + queryString, true);
    }

    /// <summary>
    /// At most one listener is kept; StartLocalWebserver stops the previous one before replacing
    /// it.
    /// </summary>
    private HttpListener httpListener;

    private void StartLocalWebserver()
    {
        // Stopping the earlier listener releases the redirect prefix for the new one.
        StopListener();
        httpListener = new HttpListener();
        httpListener.Prefixes.Add(twitchRedirectUrl);
        httpListener.Start();
        // BeginGetContext is called once per listener, so each listener handles a single redirect;
        // another sign-in needs OpenConnectUrl again.
        httpListener.BeginGetContext(IncomingHttpRequest, httpListener);
    }

    private void IncomingHttpRequest(IAsyncResult result)
    {
        // A listener that a later OpenConnectUrl stopped ends its wait here; httpListener is
        // already the new one.
        HttpListener listener = (HttpListener) result.AsyncState;
        if (!listener.IsListening)
        {
            return;
        }

        HttpListenerContext context = listener.EndGetContext(result);
        HttpListenerRequest request = context.Request;

        string code = request.QueryString.Get("code");
        string state = request.QueryString.Get("state");
        // Clearing the flag here means a missing code, a state mismatch or a failed exchange all
        // leave it false.
        TwitchConnected = false;
        string refreshtoken = request.QueryString.Get("refresh_token");
        // The state must match the value generated in OpenConnectUrl; a redirect with no code or a
        // stale state skips the exchange but still receives the page.
        if (!string.IsNullOrEmpty(code) && state == _twitchAuthStateVerify)
        {
            try
            {
                // The exchange runs synchronously on the listener's callback thread, so the
                // browser gets its page only after the token request returns.
                GetTokenFromCode(code);
            }
            catch (Exception e)
            {
                // A reply that can't be read leaves TwitchConnected false, as a failed exchange does.
                Debug.LogException(e);
            }
        }

        // The same page is sent whatever the outcome of the exchange.
        HttpListenerResponse response = context.Response;
        const string responseString = @"<!DOCTYPE html><html><head><meta charset=""utf-8""><title></title><style>body{background-color:#c9baa8}.sa{margin:auto;width:10%;height:140px;padding:26px;background-color:#c9baa8}.sa-success{border-radius:50%;border:4px solid #a5dc86;box-sizing:content-box;height:80px;padding:0;position:relative;background-color:#c9baa8;width:80px}.sa-success:after,.sa-success:before{background:#c9baa8;content:"""";height:120px;position:absolute;transform:rotate(45deg);width:60px}.sa-success:before{border-radius:40px 0 0 40px;width:26px;height:80px;top:-17px;left:5px;transform-origin:60px 60px;transform:rotate(-45deg)}.sa-success:after{border-radius:0 120px 120px 0;left:30px;top:-11px;transform-origin:0 60px;transform:rotate(-45deg);animation:rotatePlaceholder 4.25s ease-in}.sa-success-placeholder{border-radius:50%;border:4px solid green;box-sizing:content-box;height:80px;left:-4px;position:absolute;top:-4px;width:80px;z-index:2}.sa-success-fix{background-color:#c9baa8;height:90px;left:28px;position:absolute;top:8px;transform:rotate(-45deg);width:5px;z-index:1}.sa-success-long,.sa-success-tip{background-color:green;border-radius:2px;height:5px;position:absolute;z-index:2}.sa-success-tip{left:14px;top:46px;transform:rotate(45deg);width:25px;animation:animateSuccessTip .75s}.sa-success-long{right:8px;top:38px;transform:rotate(-45deg);width:47px;animation:animateSuccessLong .75s}@keyframes animateSuccessTip{0%,54%{width:0;left:1px;top:19px}70%{width:50px;left:-8px;top:37px}84%{width:17px;left:21px;top:48px}100%{width:25px;left:14px;top:45px}}@keyframes animateSuccessLong{0%,65%{width:0;right:46px;top:54px}84%{width:55px;right:0;top:35px}100%{width:47px;right:8px;top:38px}}@keyframes rotatePlaceholder{0%,5%{transform:rotate(-45deg)}100%,12%{transform:rotate(-405deg)}}</style></head><body><div class=""sa""><div class=""sa-success""><div class=""sa-success-tip""></div><div class=""sa-success-long""></div><div class=""sa-success-placeholder""></div><div class=""sa-success-fix""></div></div></div></body></html>" + "\r\n";

        byte[] buffer = Encoding.UTF8.GetBytes(responseString);
        // The length is set before writing, and closing the output stream sends the response.
        response.ContentLength64 = buffer.Length;
        Stream output = response.OutputStream;
        output.Write(buffer, 0, buffer.Length);
        output.Close();
    }

    public void StopListener()
    {
        if (httpListener == null)
        {
            return;
        }

        httpListener.Stop();
    }

    private void OnDestroy()
    {
        // Stops listening when the object is destroyed, so the redirect prefix is not left
        // registered.
        StopListener();
    }

    private void GetTokenFromCode(string code)
    {
        // The code is traded using the client secret and the same escaped redirect_uri that the
        // authorize request sent; OAuth requires the two redirect values to match.
        string url = twitchTokenUrl +
                     "?client_id=" + Singleton<CPlayerHelper>.Instance.Twitch.ClientId +
                     "&client_secret=" + Singleton<CPlayerHelper>.Instance.Twitch.ClientSecret +
                     "&code=" + code +
                     "&grant_type=authorization_code" +
                     "&redirect_uri=" + UnityWebRequest.EscapeURL(twitchRedirectUrl);

        twitchApiCallHelper.TwitchClientId = Singleton<CPlayerHelper>.Instance.Twitch.ClientId;
        // CallApi returns the reply body as a string, which is read below as JSON.
        var response = twitchApiCallHelper.CallApi(url, "POST", "", null);

        // JsonUtility fills the public fields of ApiCodeTokenResponse by name, which is why they
        // carry the reply's snake_case names.
        var apiResponseData = JsonUtility.FromJson<ApiCodeTokenResponse>(response);
        // A failed exchange (the helper has logged it) gives no token: nothing is saved and
        // TwitchConnected stays false.
        if (string.IsNullOrEmpty(apiResponseData?.access_token))
        {
            return;
        }

        // PlayerPrefs, the flag and the ConnectedToTwitch event are queued through the Dispatcher
        // because this code runs on the listener's callback thread, and PlayerPrefs belongs to
        // Unity's main thread.
        Battlehub.Dispatcher.Dispatcher.Current.BeginInvoke(() =>
        {
            TwitchConnected = true;
            PlayerPrefs.SetString("access_token", apiResponseData.access_token);
            PlayerPrefs.SetString("refresh_token", apiResponseData.refresh_token);
            EventManager.FireLocal<int>(LocalActionTypes.ConnectedToTwitch, 0);
        });
        // CPlayerHelper's Twitch data is written directly on this thread, not through the
        // Dispatcher.
        Singleton<CPlayerHelper>.Instance.Twitch.AccessToken = apiResponseData.access_token;
        Singleton<CPlayerHelper>.Instance.Twitch.RefreshToken = apiResponseData.refresh_token;
        Singleton<CPlayerHelper>.Instance.Twitch.IsActivated = true;

        _authToken = apiResponseData.access_token;
    }

    /// <summary>
    /// onSuccess runs only when helix/users answers 200 for the given token; any other status, or no
    /// answer, calls onError.
    /// </summary>
    public void CheckConnected(string access_token, string refresh_token, Action onSuccess, Action onError)
    {
        StartCoroutine(GetBroadcasterInfo(access_token, refresh_token, onSuccess, onError));
    }

    /// <summary>
    /// Runs as a coroutine, so the HttpClient request is awaited by checking it each frame rather
    /// than blocking one.
    /// </summary>
    IEnumerator GetBroadcasterInfo(string access_token, string refresh_token, Action onSuccess, Action onError)
    {
        string url = twitchUsersUrl;

        using HttpClient client = new HttpClient();

        using HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url);
        // The request names the app with Client-Id and the user with the Bearer token being
        // checked.
        message.Headers.Add("Client-Id", Singleton<CPlayerHelper>.Instance.Twitch.ClientId);
        message.Headers.Add("Authorization", "Bearer " + access_token);

        var response = client.SendAsync(message);

        // The frames go on while the request runs; a request that fails (no network, a timeout)
        // calls onError as any other status does.
        yield return new WaitUntil(() => response.IsCompleted);
        // IsCompletedSuccessfully is false for a faulted or cancelled task, so Result is read only
        // when it will not throw.
        if (response.IsCompletedSuccessfully && (int) response.Result.StatusCode == 200)
        {
            // SendAsync buffers the body by default before completing, so this Result does not
            // wait on the network.
            string responseBody = response.Result.Content.ReadAsStringAsync().Result;
            var userResult = JsonConvert.DeserializeObject<TwitchUserInfo>(responseBody);
            onSuccess?.Invoke();
        }
        else
        {
            onError?.Invoke();
        }

        yield return null;
    }
}
