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
        /// <summary>Ids of the products (costumes) the player owns.</summary>
        public readonly List<int> Owned = new List<int>();
    }

    /// <summary>A Steam micro-transaction the backend started for a player (gems to add when Steam completes it).</summary>
    public class BackendOrder
    {
        public ulong OrderId;
        public string SteamId;
        public int Gems;
        public bool Completed;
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
            { "english", new Dictionary<string, string> { { "PLAY", "Play" }, { "READY", "Ready" }, { "SETTINGS", "Settings" }, { "QUIT", "Quit" },
                { "key_179", "Commander" }, { "key_180", "Engineer" }, { "key_181", "Blacksmith" }, { "key_182", "Armorer" },
                { "key_183", "Viking" }, { "key_184", "Egypt" }, { "key_185", "Default" },
                { "key_468", "Preparing your game" }, { "key_469", "Looking for an opponent" },
                { "key_425", "Press" }, { "key_426", "Hold" }, { "key_436", "Hint" },
                { "tutorial_welcome", "Welcome to your castle" }, { "tutorial_move", "Walk around" }, { "tutorial_climb", "Climb the ladder" },
                { "tutorial_info", "Open the tent's info panel" }, { "tutorial_tent", "Enter the tent" }, { "tutorial_soldier", "Order an infantry" },
                { "tutorial_minion", "Your soldier waits for equipment" }, { "tutorial_pick_ore", "Take ore from the mine" },
                { "tutorial_put_oven", "Melt the ore in the oven" }, { "tutorial_pick_oven", "Take the molten ore" },
                { "tutorial_put_mold", "Pour it into the sword mold" }, { "tutorial_pick_mold", "Take the cast sword" },
                { "tutorial_put_anvil", "Put the sword on the anvil" }, { "tutorial_forge", "Forge the sword" },
                { "tutorial_pick_sword", "Take the finished sword" }, { "tutorial_wear", "Give the sword to your soldier" },
                { "tutorial_ballista", "Man the ballista" }, { "tutorial_map", "Switch to the map" }, { "tutorial_fire", "Fire the ballista" },
                { "tutorial_walls", "Your walls are damaged" }, { "tutorial_upgrade", "Upgrade the shield rack" },
                { "tutorial_move_rack", "Move the armor rack" }, { "tutorial_sell", "Sell the arbalet rack" },
                { "tutorial_buy", "Buy an arbalet rack and place it" }, { "tutorial_done", "You are ready for battle" },
                { "tutorial_burned", "The ore burned: throw it in the trash" }, { "tutorial_broken", "The sword broke: throw it in the trash" } } },
            { "turkish", new Dictionary<string, string> { { "PLAY", "Oyna" }, { "READY", "Hazır" }, { "SETTINGS", "Ayarlar" }, { "QUIT", "Çık" },
                { "key_179", "Komutan" }, { "key_180", "Mühendis" }, { "key_181", "Demirci" }, { "key_182", "Zırhçı" },
                { "key_183", "Viking" }, { "key_184", "Mısır" }, { "key_185", "Varsayılan" },
                { "key_468", "Oyun hazırlanıyor" }, { "key_469", "Rakip aranıyor" } } }
        };

        public string LobbyAddress = "127.0.0.1";
        public int LobbyPort = 7777;
        public string TwitchClientId = "";
        public string TwitchClientSecret = "";

        public string Url { get; private set; }

        /// <summary>The port the first game server is given; each game created after it takes the next one.</summary>
        public int GamePort = 7800;

        /// <summary>PLAYED_TUTORIAL of a player the backend meets for the first time.</summary>
        public int PlayedTutorial;

        /// <summary>Raised (on the backend's thread) when the lobby server asks for a game's server to be executed.</summary>
        public event Action<int> ServerExecuteRequested;

        /// <summary>The rune catalogue: what each rune changes (an XModifier member) on which object, and by how much.</summary>
        public readonly List<object> Runes = new List<object>
        {
            new { ID = 1, PLAYER_TYPE = "Commander", TYPE = "Health", OBJECT = "Commander", OBJECT_VARIABLE = "Health", VALUE = 1.2f },
            new { ID = 2, PLAYER_TYPE = "Engineer", TYPE = "Speed", OBJECT = "Engineer", OBJECT_VARIABLE = "MoveSpeed", VALUE = 1.1f },
            new { ID = 3, PLAYER_TYPE = "Blacksmith", TYPE = "Oven", OBJECT = "Oven", OBJECT_VARIABLE = "InteractionTime", VALUE = 0.8f },
            new { ID = 4, PLAYER_TYPE = "Armorer", TYPE = "Anvil", OBJECT = "Anvil", OBJECT_VARIABLE = "InteractionTime", VALUE = 0.8f },
            new { ID = 5, PLAYER_TYPE = "Special", TYPE = "Price", OBJECT = "AllObjects", OBJECT_VARIABLE = "Price", VALUE = 0.9f },
            new { ID = 6, PLAYER_TYPE = "Special", TYPE = "Income", OBJECT = "PassiveIncome", OBJECT_VARIABLE = "PassiveIncome", VALUE = 1.5f }
        };

        /// <summary>
        /// What a decision gate can change: one XModifier member (VARIABLE) of a category of the team's things, by
        /// VALUE, for TIME minutes (0: for good).
        /// </summary>
        private static readonly (string Object, string Variable, string Category, float Value, float Time)[] GateKinds =
        {
            ("Castle", "Health", "Castle", 1.2f, 0f),
            ("Players", "MoveSpeed", "Players", 1.1f, 1f),
            ("Commander", "Health", "Commander", 1.5f, 2f),
            ("PassiveIncome", "PassiveIncome", "Other", 1.5f, 1f),
            ("Oven", "InteractionTime", "CastleObject", 0.8f, 2f),
            ("RepairHammer", "InteractionTime", "Other", 1.5f, 1f)
        };

        /// <summary>
        /// The decision gates: four rows a level, the first two team 0's options and the last two team 1's, the
        /// kinds above in turn.
        /// </summary>
        public readonly List<object> DesicionGates = Enumerable.Range(0, 20).Select(i => (object)new
        {
            ID = i + 1, LEVEL = "LEVEL_" + (i / 4 + 1), OBJECT = GateKinds[i % 6].Object, OBJECT_VARIABLE = GateKinds[i % 6].Variable,
            CATEGORY = GateKinds[i % 6].Category, VALUE = GateKinds[i % 6].Value, TIME = GateKinds[i % 6].Time
        }).ToList();

        /// <summary>The costume catalogue of the market: id, title, price in gems and the icon key.</summary>
        public readonly List<(int Id, string Title, float Price, string ImageKey)> Products = new List<(int, string, float, string)>
        {
            (1, "Viking Helmet", 150f, "viking_helmet"), (2, "Pharaoh Crown", 300f, "pharaoh_crown"),
            (3, "Knight Cape", 200f, "knight_cape"), (4, "Golden Hammer", 500f, "golden_hammer")
        };

        /// <summary>The micro-transaction orders the backend issued, by Steam order id.</summary>
        public readonly Dictionary<ulong, BackendOrder> Orders = new Dictionary<ulong, BackendOrder>();

        /// <summary>Achievement progress by Steam id, as the game servers last sent it.</summary>
        public readonly Dictionary<string, JObject> Achievements = new Dictionary<string, JObject>();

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

                try
                {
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
                catch (Exception)
                {
                    // A request that fails to be read or answered (the server stopped meanwhile) is dropped; the
                    // thread goes on while the server listens.
                }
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
                case 6: return Runes;
                case 5: return DesicionGates;
                case 12: return GetGameDetails((int)data["GAME_ID"]);
                case 16: return GameServerReady((int)data["GAME_ID"]);
                case 17: return EndGame((string)data["GAME_GUID"]);
                case 19: return GetAchievements((string)data["STEAM_ID"]);
                case 20: return SendAchievements(data);
                case 8: return GameCreate(data);
                case 14: return GameServerExecuted((int)data["GAME_ID"]);
                case 15: return GameServerStatus((int)data["GAME_ID"]);
                case 28: return Runes;
                case 31: return UpdateTeamId((string)data["STEAM_ID"], (string)data["TEAM_ID"]);
                case 26: return ProductList((string)data["STEAM_ID"]);
                case 27: throw new InvalidOperationException("Purchase of product " + (int)data["PRODUCT_ID"] + " not paid");
                case 25: return CompleteOrder((ulong)data["ORDER_ID"]);
                case 29: throw new InvalidOperationException("No demo or licence check passes here");
                case 18: return GetCpuGame((string)data["GAME_TYPE"], (int)data["DIFFICULTY"]);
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
                player = new BackendPlayer { SteamId = steamId, PlayedTutorial = PlayedTutorial };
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

        private object GetGameDetails(int gameId)
        {
            var game = Games.First(x => x.GameId == gameId);
            var players = JArray.Parse(game.Players ?? "[]");
            var winCounts = game.WinCounts ?? JsonConvert.SerializeObject(players.Select(x => (string)x["SteamId"]).Select(id => new
            {
                steam_id = id,
                win_count = Players.TryGetValue(id, out var p) ? p.WinCount : 0
            }));
            return new
            {
                GAME_ID = game.GameId, SERVER_ID = game.GameId, SERVER_PORT = game.Port, SERVER_ADDRESS = game.Address,
                TEAMS = game.Teams, ROOMS = game.Rooms, PLAYERS = game.Players, SERVER_STATUS = game.Status,
                GAME_GUID = game.Guid, GAME_TYPE = game.Type, DIFFICULTY = game.Difficulty, WIN_COUNTS = winCounts,
                API_URL = Url + "api"
            };
        }

        private object GameServerReady(int gameId)
        {
            var game = Games.First(x => x.GameId == gameId);
            game.Status = "OPENED";
            return new { GAME_ID = game.GameId, GAME_GUID = game.Guid, STATUS = game.Status };
        }

        private object EndGame(string guid)
        {
            var game = Games.First(x => x.Guid == guid);
            game.Ended = true;
            // A tutorial's players have played it: the next sign-in is not sent to it again.
            if (game.Type == "Tutorial" && game.Players != null)
            {
                foreach (var entry in JArray.Parse(game.Players))
                {
                    if (Players.TryGetValue((string)entry["SteamId"], out var player))
                    {
                        player.PlayedTutorial = 1;
                    }
                }
            }

            return new { GAME_ID = game.GameId, GAME_GUID = game.Guid };
        }

        private object GetAchievements(string steamId)
        {
            return Achievements.TryGetValue(steamId, out var record) ? record : new JObject { ["STEAM_ID"] = steamId };
        }

        /// <summary>Keeps the player's counters; the competitive win count is the one the profile shows.</summary>
        private object SendAchievements(JObject data)
        {
            var steamId = (string)data["STEAM_ID"];
            var record = (JObject)data.DeepClone();
            record.Remove("API_KEY");
            record.Remove("GAME_ID");
            // An achievement reached is claimed: the next match's game server does not unlock it again.
            foreach (var (counter, threshold, claimed) in new[]
            {
                ("MINION_KILL_COUNT", 500, "MINION_500_KILL_CLAIMED"), ("MINION_KILL_COUNT", 1000, "MINION_1000_KILL_CLAIMED"),
                ("DIAMOND_MINION_KILL_COUNT", 100, "DIAMOND_MINION_KILL_CLAIMED"), ("MINION_KILL_BALISTA_COUNT", 100, "MINION_KILL_BALISTA_CLAIMED"),
                ("MINION_PRODUCTION", 500, "MINION_PRODUCTION_CLAIMED"), ("WIN_COMPETITIVE_COUNT", 25, "WIN_COMPETITIVE_25_CLAIMED"),
                ("WIN_COMPETITIVE_COUNT", 100, "WIN_COMPETITIVE_100_CLAIMED")
            })
            {
                record[claimed] = (int)record[counter] >= threshold;
            }

            Achievements[steamId] = record;
            if (Players.TryGetValue(steamId, out var player))
            {
                player.WinCount = (int)data["WIN_COMPETITIVE_COUNT"];
            }

            return new { STEAM_ID = steamId };
        }

        private object UpdateTeamId(string steamId, string teamId)
        {
            Players[steamId].TeamId = teamId;
            return new { STEAM_ID = steamId, TEAM_ID = teamId };
        }

        /// <summary>A new game record for the lobby's match, WAITING for its server, on the next free game port.</summary>
        private object GameCreate(JObject data)
        {
            var game = new BackendGame
            {
                GameId = Games.Count == 0 ? 1 : Games.Max(x => x.GameId) + 1,
                Guid = (string)data["GAME_GUID"],
                Type = (string)data["GAME_TYPE"],
                Difficulty = (int)data["DIFFICULTY"],
                Port = GamePort + Games.Count,
                Teams = (string)data["TEAMS"],
                Rooms = (string)data["ROOMS"],
                Players = (string)data["PLAYERS"]
            };
            Games.Add(game);
            return new
            {
                GAME_ID = game.GameId, GAME_GUID = game.Guid, SERVER_ADDRESS = game.Address, SERVER_PORT = game.Port,
                PLAYERS = game.Players, API_URL = Url + "api"
            };
        }

        private object GameServerExecuted(int gameId)
        {
            var game = Games.First(x => x.GameId == gameId);
            ServerExecuteRequested?.Invoke(game.GameId);
            return new { GAME_ID = game.GameId, GAME_GUID = game.Guid, STATUS = game.Status };
        }

        private object GameServerStatus(int gameId)
        {
            var game = Games.First(x => x.GameId == gameId);
            return new { GAME_ID = game.GameId, GAME_GUID = game.Guid, STATUS = game.Status };
        }

        /// <summary>
        /// The CPU scripts of "1VSCPU" games by difficulty (the disguised fallback games use -3 and -2): at SECOND
        /// the CPU sends a unit of TYPE dressed in items of ITEM_LEVEL, or builds a SIEGE_WEAPON at that level.
        /// A harder script sends a unit more often, in better items; every fourth is a siege weapon.
        /// </summary>
        public readonly Dictionary<int, List<(int Second, string Type, int ItemLevel)>> CpuScripts = new[] { -3, -2, 0, 1, 2 }
            .ToDictionary(d => d, d => Enumerable.Range(0, 12)
                .Select(i => (5 + i * (40 - 5 * d), new[] { "INFANTRY", "ARCHER", "CAVALRY", "SIEGE_WEAPON" }[i % 4], Math.Clamp(d, 0, 2)))
                .ToList());

        /// <summary>The CPU script of a PVE game as rows: each step with the items its unit wears (-1: none).</summary>
        private object GetCpuGame(string gameType, int difficulty)
        {
            if (gameType != "1VSCPU" || !CpuScripts.TryGetValue(difficulty, out var script))
            {
                throw new InvalidOperationException("No CPU script for " + gameType + " at difficulty " + difficulty);
            }

            return script.Select(x =>
            {
                // The level of an item the unit wears, -1 for one it does not.
                int Item(params string[] wearers) => wearers.Contains(x.Type) ? x.ItemLevel : -1;
                return new
                {
                    TYPE = x.Type, DIFFICULTY = difficulty, SECOND = x.Second, SWORD = Item("INFANTRY", "CAVALRY"),
                    ARMOR = Item("INFANTRY", "ARCHER", "CAVALRY"), SHIELD = Item("INFANTRY"), ARBALET = Item("ARCHER"),
                    VEHICLE = Item("CAVALRY"), LEVEL = Item("SIEGE_WEAPON")
                };
            }).ToList();
        }

        /// <summary>The costume catalogue, each product marked BOUGHT when the player owns it.</summary>
        private object ProductList(string steamId)
        {
            var owned = Players.TryGetValue(steamId, out var player) ? player.Owned : new List<int>();
            return Products.Select(x => new
            {
                ID = x.Id, TITLE = x.Title, PRICE = x.Price, BOUGHT = owned.Contains(x.Id) ? 1 : 0, IMAGE_KEY = x.ImageKey
            }).ToList();
        }

        /// <summary>
        /// Steam authorized an order: an order this backend issued and not yet completed adds its gems ("OK");
        /// any other order is refused and the gems stay.
        /// </summary>
        private object CompleteOrder(ulong orderId)
        {
            if (!Orders.TryGetValue(orderId, out var order) || order.Completed || !Players.TryGetValue(order.SteamId, out var player))
            {
                return new { response = new { result = "Failure", totalEmerald = 0 } };
            }

            order.Completed = true;
            player.Gems += order.Gems;
            return new { response = new { result = "OK", totalEmerald = (int)player.Gems } };
        }
    }
}
