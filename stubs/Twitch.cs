// Stand-in for Twitch (id.twitch.tv OAuth, the Helix API at api.twitch.tv/helix and the chat server
// irc.chat.twitch.tv): an HTTP server and an IRC server on 127.0.0.1, written from the calls in src/. It knows one
// registered application (client id, secret, redirect) and one user signed in to the browser; codes, tokens, users,
// polls and chat channels are made from the requests and kept in memory, and the application, the users and the tokens
// it issued also in a file in its working folder (twitch.json), kept across starts as a service keeps them. Not the
// real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Twitch
{
    public class TwitchUser
    {
        public string Id;
        public string Login;
    }

    public class TwitchToken
    {
        public string ClientId;
        public TwitchUser User;
        public string[] Scopes;
    }

    public class TwitchPoll
    {
        public string Id;
        public TwitchUser Broadcaster;
        public string Title;
        public List<string> Choices;
        public List<int> Votes;
        public HashSet<string> Voters = new HashSet<string>();
        public int Duration;
        public DateTime StartedAt;
        public string Status = "ACTIVE";
    }

    /// <summary>
    /// Start(httpPort, ircPort) listens on http://127.0.0.1:httpPort/ (/oauth2/authorize, /oauth2/token,
    /// /helix/users, /helix/polls) and on 127.0.0.1:ircPort for chat (PASS, NICK, JOIN, PART, PING, PRIVMSG).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TwitchServer
    {
        [JsonProperty] public string ClientId = NewKey();
        [JsonProperty] public string ClientSecret = NewKey();
        public string RedirectUri;
        /// <summary>The login of the user signed in to Twitch in the player's browser.</summary>
        public string BrowserUser = "streamer";

        [JsonProperty] public readonly Dictionary<string, TwitchUser> Users = new Dictionary<string, TwitchUser>();
        [JsonProperty] public readonly Dictionary<string, TwitchToken> AccessTokens = new Dictionary<string, TwitchToken>();
        [JsonProperty] public readonly Dictionary<string, TwitchToken> RefreshTokens = new Dictionary<string, TwitchToken>();
        public readonly List<TwitchPoll> Polls = new List<TwitchPoll>();

        private readonly Dictionary<string, (TwitchToken token, string redirect)> _codes = new Dictionary<string, (TwitchToken, string)>();
        private readonly Dictionary<string, List<ChatClient>> _channels = new Dictionary<string, List<ChatClient>>();
        private readonly object _lock = new object();
        private static readonly JsonSerializerSettings FileSettings = new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects };
        private HttpListener _http;
        private TcpListener _irc;

        public string Url { get; private set; }
        public int IrcPort { get; private set; }

        public void Start(int httpPort, int ircPort)
        {
            if (File.Exists("twitch.json"))
            {
                JsonConvert.PopulateObject(File.ReadAllText("twitch.json"), this, FileSettings);
            }

            Url = "http://127.0.0.1:" + httpPort + "/";
            _http = new HttpListener();
            _http.Prefixes.Add(Url);
            _http.Start();
            new Thread(ListenHttp) { IsBackground = true, Name = "TwitchHttp" }.Start();
            IrcPort = ircPort;
            _irc = new TcpListener(IPAddress.Loopback, ircPort);
            _irc.Start();
            new Thread(ListenIrc) { IsBackground = true, Name = "TwitchIrc" }.Start();
        }

        public void Stop()
        {
            _http?.Close();
            _irc?.Stop();
            lock (_lock)
            {
                foreach (var client in _channels.Values.SelectMany(x => x).ToList())
                {
                    client.Tcp.Close();
                }
            }
        }

        /// <summary>Stand-in's own: a viewer says a line in a channel's chat.</summary>
        public void Say(string channel, string viewer, string text)
        {
            Relay(null, channel.TrimStart('#').ToLowerInvariant(), viewer.ToLowerInvariant(), text);
        }

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 30);
        }

        private TwitchUser User(string login)
        {
            if (!Users.TryGetValue(login, out var user))
            {
                user = new TwitchUser { Id = (141000 + Users.Count).ToString(), Login = login };
                Users[login] = user;
            }

            return user;
        }

        private void ListenHttp()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    var request = context.Request;
                    var query = request.QueryString;
                    var body = new StreamReader(request.InputStream).ReadToEnd();
                    var bearer = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
                    int status;
                    object reply;
                    lock (_lock)
                    {
                        switch (request.HttpMethod + " " + request.Url.AbsolutePath)
                        {
                            case "GET /oauth2/authorize":
                                (status, reply) = Authorize(query["client_id"], query["redirect_uri"], query["response_type"], query["scope"], query["state"]);
                                break;
                            case "POST /oauth2/token":
                                (status, reply) = Token(query.Count > 0 ? query : System.Web.HttpUtility.ParseQueryString(body));
                                break;
                            case "GET /helix/users":
                                (status, reply) = Authorized(bearer, request.Headers["Client-Id"], null, out var token)
                                    ?? (200, new { data = new[] { new { id = token.User.Id, login = token.User.Login, display_name = token.User.Login } } });
                                break;
                            case "POST /helix/polls":
                                (status, reply) = Authorized(bearer, request.Headers["Client-Id"], "channel:manage:polls", out token)
                                    ?? (Body(body) is JObject created ? CreatePoll(token.User, created) : Error(400, "Invalid request body"));
                                break;
                            case "PATCH /helix/polls":
                                (status, reply) = Authorized(bearer, request.Headers["Client-Id"], "channel:manage:polls", out token)
                                    ?? (Body(body) is JObject ended ? EndPoll(token.User, ended) : Error(400, "Invalid request body"));
                                break;
                            default:
                                (status, reply) = Error(404, "Not Found");
                                break;
                        }
                    }

                    var response = context.Response;
                    response.StatusCode = status;
                    if (reply is Uri redirect)
                    {
                        response.Redirect(redirect.AbsoluteUri);
                    }
                    else
                    {
                        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                        response.ContentType = "application/json";
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }

                    response.Close();
                }
                catch (Exception)
                {
                    // A request that fails to be read or answered (the server stopped meanwhile) is dropped.
                }
            }
        }

        /// <summary>The request's JSON object; null for a body that is none (e.g. `null`) or not JSON.</summary>
        private static JObject Body(string body)
        {
            try
            {
                return JToken.Parse(body) as JObject;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static (int, object) Error(int status, string message)
        {
            return (status, new { error = ((HttpStatusCode)status).ToString(), status, message });
        }

        /// <summary>The browser's user grants the application the scopes: a fresh code goes back to the redirect.</summary>
        private (int, object) Authorize(string clientId, string redirectUri, string responseType, string scope, string state)
        {
            if (clientId != ClientId || redirectUri != RedirectUri || responseType != "code")
            {
                return Error(400, "invalid client, redirect_uri or response_type");
            }

            // Twitch shows its sign-in and consent page before redirecting. Here BrowserUser
            // approves every request with a matching client id, redirect and response type at
            // once, and the code carries whatever scopes were asked for.
            var code = NewKey();
            var token = new TwitchToken { ClientId = clientId, User = User(BrowserUser), Scopes = (scope ?? "").Split(' ', '+') };
            _codes[code] = (token, redirectUri);
            Console.WriteLine("[twitch] " + BrowserUser + " authorized the application");
            return (302, new Uri(redirectUri + "?code=" + code + "&scope=" + Uri.EscapeDataString(scope ?? "") + "&state=" + state));
        }

        private (int, object) Token(System.Collections.Specialized.NameValueCollection form)
        {
            if (form["client_id"] != ClientId || form["client_secret"] != ClientSecret)
            {
                return Error(403, "invalid client secret");
            }

            TwitchToken grant;
            if (form["grant_type"] == "authorization_code")
            {
                if (!_codes.TryGetValue(form["code"] ?? "", out var code) || code.redirect != form["redirect_uri"])
                {
                    return Error(400, "Invalid authorization code");
                }

                _codes.Remove(form["code"]);
                grant = code.token;
                RefreshTokens[NewKey()] = grant;
            }
            else if (form["grant_type"] != "refresh_token" || !RefreshTokens.TryGetValue(form["refresh_token"] ?? "", out grant))
            {
                return Error(400, "Invalid refresh token");
            }

            var access = NewKey();
            AccessTokens[access] = grant;
            Console.WriteLine("[twitch] token (" + form["grant_type"] + ") for " + grant.User.Login);
            File.WriteAllText("twitch.json", JsonConvert.SerializeObject(this, FileSettings));
            return (200, new
            {
                access_token = access,
                refresh_token = RefreshTokens.First(x => x.Value == grant).Key,
                expires_in = 14400,
                scope = grant.Scopes,
                token_type = "bearer"
            });
        }

        /// <summary>Null when the bearer token is known, was issued to this client and holds the scope; else the error.</summary>
        private (int, object)? Authorized(string bearer, string clientId, string scope, out TwitchToken token)
        {
            if (!AccessTokens.TryGetValue(bearer, out token) || token.ClientId != clientId)
            {
                return Error(401, "Invalid OAuth token");
            }

            if (scope != null && !token.Scopes.Contains(scope))
            {
                return Error(401, "Missing scope: " + scope);
            }

            return null;
        }

        private (int, object) CreatePoll(TwitchUser user, JObject body)
        {
            var choices = body["choices"]?.Select(x => (string)x["title"]).ToList() ?? new List<string>();
            var duration = body.Value<int>("duration");
            if ((string)body["broadcaster_id"] != user.Id || choices.Count < 2 || choices.Count > 5 || duration < 15 || duration > 1800)
            {
                return Error(400, "invalid poll");
            }

            if (Polls.Any(x => x.Broadcaster == user && Status(x) == "ACTIVE"))
            {
                return Error(400, "the channel already has an active poll");
            }

            var poll = new TwitchPoll
            {
                Id = Guid.NewGuid().ToString(), Broadcaster = user, Title = (string)body["title"], Choices = choices,
                Votes = choices.Select(x => 0).ToList(), Duration = duration, StartedAt = DateTime.UtcNow
            };
            Polls.Add(poll);
            Console.WriteLine("[twitch] poll in #" + user.Login + ": " + poll.Title + " (" + string.Join("/", choices) + ")");
            return (200, Data(poll));
        }

        private (int, object) EndPoll(TwitchUser user, JObject body)
        {
            var poll = Polls.FirstOrDefault(x => x.Id == (string)body["id"] && x.Broadcaster == user && (string)body["broadcaster_id"] == user.Id);
            var status = (string)body["status"];
            if (poll == null || (status != "TERMINATED" && status != "ARCHIVED"))
            {
                return Error(400, "invalid poll or status");
            }

            if (Status(poll) == "ACTIVE")
            {
                poll.Status = status;
            }

            Console.WriteLine("[twitch] poll in #" + user.Login + " " + Status(poll).ToLowerInvariant() + ": " +
                string.Join(", ", poll.Choices.Select((x, i) => x + " " + poll.Votes[i])));
            return (200, Data(poll));
        }

        /// <summary>An active poll completes on its own once its duration has passed.</summary>
        private static string Status(TwitchPoll poll)
        {
            if (poll.Status == "ACTIVE" && DateTime.UtcNow > poll.StartedAt.AddSeconds(poll.Duration))
            {
                poll.Status = "COMPLETED";
            }

            return poll.Status;
        }

        private static object Data(TwitchPoll poll)
        {
            return new
            {
                data = new[]
                {
                    new
                    {
                        id = poll.Id, broadcaster_id = poll.Broadcaster.Id, broadcaster_login = poll.Broadcaster.Login, title = poll.Title,
                        choices = poll.Choices.Select((x, i) => new { id = poll.Id + "-" + i, title = x, votes = poll.Votes[i] }),
                        status = Status(poll), duration = poll.Duration, started_at = poll.StartedAt.ToString("o")
                    }
                }
            };
        }

        private class ChatClient
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public string Nick;
            public string Token;

            public void Send(string line)
            {
                lock (this)
                {
                    try
                    {
                        Writer.WriteLine(line);
                    }
                    catch (Exception)
                    {
                        // The viewer's connection is gone; its reader thread removes it.
                    }
                }
            }
        }

        private void ListenIrc()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = _irc.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                new Thread(() => Chat(tcp)) { IsBackground = true, Name = "TwitchChat" }.Start();
            }
        }

        private void Chat(TcpClient tcp)
        {
            var stream = tcp.GetStream();
            var client = new ChatClient { Tcp = tcp, Writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true } };
            var reader = new StreamReader(stream);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var space = line.IndexOf(' ');
                    var command = space < 0 ? line : line.Substring(0, space);
                    var argument = space < 0 ? "" : line.Substring(space + 1);
                    lock (_lock)
                    {
                        switch (command)
                        {
                            case "PASS":
                                client.Token = argument.Replace("oauth:", "");
                                break;
                            case "NICK":
                                if (!AccessTokens.TryGetValue(client.Token ?? "", out var token) || token.User.Login != argument.ToLowerInvariant()
                                    || !token.Scopes.Contains("chat:read"))
                                {
                                    client.Send(":tmi.twitch.tv NOTICE * :Login authentication failed");
                                    tcp.Close();
                                    return;
                                }

                                client.Nick = token.User.Login;
                                client.Send(":tmi.twitch.tv 001 " + client.Nick + " :Welcome, GLHF!");
                                break;
                            case "JOIN":
                                var joined = argument.TrimStart('#').ToLowerInvariant();
                                if (client.Nick != null)
                                {
                                    Members(joined).Add(client);
                                    // Every member, the joiner included, gets each joiner's JOIN
                                    // line, and no NAMES list follows. Twitch sends other users'
                                    // JOIN lines only to clients that requested the membership
                                    // capability.
                                    Members(joined).ForEach(x => x.Send(":" + client.Nick + "!" + client.Nick + "@" + client.Nick + ".tmi.twitch.tv JOIN #" + joined));
                                    Console.WriteLine("[twitch] " + client.Nick + " joined #" + joined);
                                }
                                break;
                            case "PART":
                                var left = argument.TrimStart('#').ToLowerInvariant();
                                Members(left).ForEach(x => x.Send(":" + client.Nick + "!" + client.Nick + "@" + client.Nick + ".tmi.twitch.tv PART #" + left));
                                Members(left).Remove(client);
                                break;
                            case "PING":
                                client.Send("PONG " + argument);
                                break;
                            case "PRIVMSG":
                                var colon = argument.IndexOf(" :", StringComparison.Ordinal);
                                if (client.Nick != null && colon > 0)
                                {
                                    Relay(client, argument.Substring(0, colon).TrimStart('#').ToLowerInvariant(), client.Nick, argument.Substring(colon + 2));
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
            finally
            {
                lock (_lock)
                {
                    _channels.Values.ToList().ForEach(x => x.Remove(client));
                }

                tcp.Close();
            }
        }

        private List<ChatClient> Members(string channel)
        {
            if (!_channels.TryGetValue(channel, out var members))
            {
                members = new List<ChatClient>();
                _channels[channel] = members;
            }

            return members;
        }

        /// <summary>
        /// A chat line reaches everyone else in the channel; a line naming a choice of the channel's active
        /// poll is that viewer's vote (one a viewer).
        /// </summary>
        private void Relay(ChatClient from, string channel, string viewer, string text)
        {
            lock (_lock)
            {
                Console.WriteLine("[twitch] #" + channel + " <" + viewer + "> " + text);
                foreach (var member in Members(channel).Where(x => x != from))
                {
                    member.Send(":" + viewer + "!" + viewer + "@" + viewer + ".tmi.twitch.tv PRIVMSG #" + channel + " :" + text);
                }

                var poll = Polls.FirstOrDefault(x => x.Broadcaster.Login == channel && Status(x) == "ACTIVE");
                var choice = poll?.Choices.FindIndex(x => string.Equals(x, text.Trim(), StringComparison.OrdinalIgnoreCase)) ?? -1;
                if (choice >= 0 && poll.Voters.Add(viewer))
                {
                    poll.Votes[choice]++;
                }
            }
        }
    }
}
