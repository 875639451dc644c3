// Stand-in for the game's backend web API (the server that the game's WebApi talks to): an HTTP
// server on 127.0.0.1 that answers each request from the request itself and its own memory
// (players, sessions, games, languages). Written from the calls in src/; not the real service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class BackendPlayer
    {
        public string SteamId;
        public string Name;
        public string TeamId;
        public string Country;
        public string GameLanguage;
        public string Currency = "USD";
        public float Gems;
        public int WinCount;
        public int PlayedTutorial;
    }

    public class BackendGame
    {
        public int GameId;
        public string Guid;
        public string Status = "WAITING";
        public string Type = "PVP";
        public int Difficulty;
        public string Address = "127.0.0.1";
        public int Port;
        public string Teams;
        public string Rooms;
        public string Players;
        public string WinCounts;
        public bool Ended;
    }

    /// <summary>
    /// The backend. Start(port) listens on http://127.0.0.1:port/; GET /proxy gives the API
    /// addresses, POST /api takes a Request and answers a Response.
    /// </summary>
    public class BackendServer
    {
        public const int LanguageVersion = 1;

        public readonly Dictionary<string, BackendPlayer> Players = new Dictionary<string, BackendPlayer>();
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public readonly List<BackendGame> Games = new List<BackendGame>();
        public readonly Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>
        {
            { "english", new Dictionary<string, string> { { "PLAY", "Play" }, { "READY", "Ready" }, { "SETTINGS", "Settings" }, { "QUIT", "Quit" } } },
            { "turkish", new Dictionary<string, string> { { "PLAY", "Oyna" }, { "READY", "Hazır" }, { "SETTINGS", "Ayarlar" }, { "QUIT", "Çık" } } }
        };

        public string LobbyAddress = "127.0.0.1";
        public int LobbyPort = 7777;
        public string TwitchClientId = "";
        public string TwitchClientSecret = "";

        public string Url { get; private set; }

        private HttpListener _listener;
        private readonly object _lock = new object();

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "Backend" }.Start();
        }

        public void Stop()
        {
            _listener?.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string reply;
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/proxy")
                {
                    var api = Url + "api";
                    reply = JsonConvert.SerializeObject(new { api = new { Development = api, Beta = api, Production = api } });
                }
                else
                {
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (_lock)
                    {
                        reply = JsonConvert.SerializeObject(Handle(JObject.Parse(body)));
                    }
                }

                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private object Handle(JObject request)
        {
            var type = (int)request["ActionType"];
            var data = request["Data"] as JObject ?? new JObject();
            var isAdmin = request.Value<bool>("IsAdmin");
            if (data[isAdmin ? "API_KEY" : "CLIENT_API_KEY"] == null)
            {
                return Error(type, "Missing key");
            }

            try
            {
                var result = Answer(type, data);
                return result == null
                    ? Error(type, "Unknown action " + type)
                    : new { ActionType = type, HasError = false, Description = "", Data = result };
            }
            catch (Exception e)
            {
                return Error(type, e.Message);
            }
        }

        private static object Error(int type, string description)
        {
            return new { ActionType = type, HasError = true, Description = description, Data = (object)null };
        }

        private object Answer(int type, JObject data)
        {
            switch (type)
            {
                case 1: return Login(data);
                case 2:
                    return new { SERVER_REGION = (string)data["REGION"], SERVER_NAME = "Lobby", SERVER_ADDRESS = LobbyAddress, SERVER_PORT = LobbyPort };
                case 13: return CheckActiveGame((string)data["STEAM_ID"]);
                case 21: return LoadLanguage((string)data["GAME_LANGUAGE"]);
                case 24:
                    return new { response = new { @params = new { currency = Players[(string)data["STEAM_ID"]].Currency } } };
                default: return null;
            }
        }

        private object Login(JObject data)
        {
            var steamId = (string)data["STEAM_ID"];
            if (!Players.TryGetValue(steamId, out var player))
            {
                player = new BackendPlayer { SteamId = steamId };
                Players.Add(steamId, player);
            }

            player.Name = (string)data["STEAM_NAME"];
            player.Country = (string)data["COUNTRY"];
            player.GameLanguage = player.GameLanguage ?? (string)data["GAME_LANGUAGE"];
            var team = (string)data["TEAM_ID"];
            player.TeamId = string.IsNullOrEmpty(team) ? player.TeamId ?? Guid.NewGuid().ToString("N") : team;

            var session = Guid.NewGuid().ToString("N");
            Sessions[session] = steamId;
            return new
            {
                SESSION_ID = session,
                TEAM_ID = player.TeamId,
                STEAM_ID = steamId,
                GAME_LANGUAGE = player.GameLanguage,
                TOTAL_EMERALD = player.Gems,
                WIN_COMPETITIVE_COUNT = player.WinCount,
                PLAYED_TUTORIAL = player.PlayedTutorial,
                LANGUAGE_VERSION = LanguageVersion,
                TWITCH_CLIENT_ID = TwitchClientId,
                TWITCH_CLIENT_SECRET = TwitchClientSecret
            };
        }

        private object CheckActiveGame(string steamId)
        {
            foreach (var game in Games.Where(x => !x.Ended && x.Status == "OPENED" && x.Players != null))
            {
                var player = JArray.Parse(game.Players).FirstOrDefault(x => (string)x["SteamId"] == steamId);
                if (player != null)
                {
                    return new
                    {
                        GAME_FOUND = 1, GAME_ID = game.GameId, GAME_GUID = game.Guid, GAME_TYPE = game.Type,
                        SERVER_ADDRESS = game.Address, SERVER_PORT = game.Port, ROLE = (int)player["Role"]
                    };
                }
            }

            return new { GAME_FOUND = 0 };
        }

        private object LoadLanguage(string language)
        {
            if (language == null || !Languages.TryGetValue(language, out var rows))
            {
                rows = Languages["english"];
            }

            return rows.Select(x => new { Key = x.Key, Content = x.Value }).ToList();
        }
    }
}
