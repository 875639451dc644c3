/*
 * Sends one synchronous HTTP request through a static HttpClient, adding the Client-Id header when
 * set, any caller headers, and a JSON body when one is given. A failing status is logged, but its
 * reply body is still returned; only a request exception gives the empty string.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using UnityEngine;

/// <summary>
/// Makes one blocking call to the Twitch API and returns the reply body (empty when the call
/// fails). The Client-Id header is added when TwitchClientId is set.
/// </summary>
public class TwitchApiCallHelper : MonoBehaviour
{
    public string TwitchClientId;

    /// <summary>
    /// One client is shared by every instance and every call.
    /// </summary>
    private static readonly HttpClient _client = new HttpClient();

    public string CallApi(string url, string method, string body, Dictionary<string, string> headers)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), url);

        if (!string.IsNullOrEmpty(TwitchClientId))
        {
            request.Headers.TryAddWithoutValidation("Client-Id", TwitchClientId);
        }

        if (headers != null)
        {
            foreach (var header in headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        if (!string.IsNullOrEmpty(body))
        {
            // A null or empty body sends the request with no content at all.
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        }

        try
        {
            using (var response = _client.Send(request))
            {
                // The body is read before the status check, so error replies still return their
                // text.
                string result = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    Debug.LogError("Twitch call " + method + " " + url + " failed: " + (int)response.StatusCode);
                }

                return result;
            }
        }
        catch (HttpRequestException e)
        {
            Debug.LogError("Twitch call " + method + " " + url + " failed: " + e.Message);
            // Only HttpRequestException is caught here; other exceptions reach the caller.
            return "";
        }
    }
}
