using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Mirror;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// Other players' machines, for the sessions that need more players than this process's one: `join Name [own]`
    /// signs a player in to the backend with a Steam id of its own (into the local player's party, as an
    /// accepted invite would, or with `own` into a party of its own) and connects its client to the lobby
    /// server, which it tells who it is as the game's client does; `as Name Method [args]` calls a method (a
    /// Command) of its player object; `accept Name` takes its invite in the Steam overlay; `play Name` moves it to the match its lobby found; `leave Name` disconnects it.
    /// What reaches its screen prints as `[Name] ...`.
    /// </summary>
    public class RemotePlayers
    {
        private readonly Host _host;
        private readonly Dictionary<string, RemoteClient> _clients = new Dictionary<string, RemoteClient>();

        public RemotePlayers(Host host)
        {
            _host = host;
        }

        /// <summary>That player's client, e.g. to make a call of its own (RemoteClient.Call).</summary>
        public RemoteClient this[string name] => _clients[name];

        public bool Has(string name) => _clients.ContainsKey(name);

        public RemoteClient Join(string name, bool ownParty)
        {
            var steamId = (76561199000000001UL + (ulong)_clients.Count).ToString();
            var local = CPlayerHelper.Instance.Player;
            var data = new Dictionary<string, object>
            {
                { "STEAM_ID", steamId }, { "STEAM_NAME", name }, { "COUNTRY", local.Country }, { "GAME_LANGUAGE", "english" },
                { "TEAM_ID", ownParty ? "" : local.PlayerLobbyObject?.TeamId ?? local.TeamId }
            };
            JObject login;
            using (var http = new HttpClient())
            {
                var body = new StringContent(JsonConvert.SerializeObject(Request.Create(ActionTypes.Login, data, false)), Encoding.UTF8, "application/json");
                login = (JObject)JObject.Parse(http.PostAsync(_host.Backend.Url + "api", body).Result.Content.ReadAsStringAsync().Result)["Data"];
            }

            var client = RemoteClient.Connect(name, _host.Backend.LobbyAddress, (ushort)_host.Settings.LobbyPort);
            _clients[name] = client;
            client.Send(new LobbyPlayerData
            {
                TeamId = (string)login["TEAM_ID"], SteamId = steamId, NickName = name, SessionId = (string)login["SESSION_ID"]
            });
            _host.Wait(Engine.FrameTime);
            return client;
        }

        /// <summary>A call of the remote player's own client on its player object, with the typed arguments.</summary>
        public void As(string name, string methodName, string[] words)
        {
            var player = _clients[name].Player;
            var found = player.GetComponents<NetworkBehaviour>()
                .SelectMany(b => b.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => (b, m)))
                .FirstOrDefault(x => x.m.Name == methodName && x.m.GetParameters().Length == words.Length);
            if (found.m == null)
            {
                Console.WriteLine("no " + methodName + " with " + words.Length + " arguments on " + name + "'s player");
                return;
            }

            _host.Call(found.m, found.b, found.m.GetParameters().Select((p, i) => p.ParameterType == typeof(Vector3)
                ? Vector(words[i]) : Host.Convert(words[i], p.ParameterType)).ToArray(), _clients[name]);
        }

        /// <summary>A point typed as x,y,z.</summary>
        private static Vector3 Vector(string text)
        {
            var xyz = text.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        /// <summary>The remote player's client moves to the match that its lobby found for it.</summary>
        public void Play(string name)
        {
            var lobby = _clients[name];
            if (!lobby.LastReceived.TryGetValue(nameof(LobbyPlayer.ActivateGameFound), out var found))
            {
                Console.WriteLine("no match found for " + name);
                return;
            }

            var response = (CreateGameResponse)found[1];
            var player = lobby.Player.GetComponent<LobbyPlayer>();
            lobby.Disconnect();
            EnterMatch(name, player.SteamId, player.Type, response.SERVER_ADDRESS, response.SERVER_PORT);
        }

        /// <summary>
        /// As the game's client does: it connects to the game server and tells it who it is and its role, and its
        /// player, once there, sends its data (GamePlayer.Start) and stands at its castle's spawn point (CharacterControl).
        /// </summary>
        public GamePlayer EnterMatch(string name, string steamId, PlayerType role, string address, int port)
        {
            var game = RemoteClient.Connect(name, address, (ushort)port);
            _clients[name] = game;
            game.Send(new PlayerTeamData { SteamId = steamId, Role = role });
            var player = game.Player.GetComponent<GamePlayer>();
            game.Call(() => player.SetData(steamId, name, new TwitchData()));
            player.transform.position = CTeamHelper.GetTeamCastle(player.Team).PlayerSpawnPoints[0].position;
            _host.Wait(Engine.FrameTime);
            return player;
        }

        /// <summary>This process's player accepts that player's invite in the Steam overlay (its party's team).</summary>
        public void Accept(string name)
        {
            var team = _clients[name].Player.GetComponent<LobbyPlayer>().TeamId;
            Steamworks.SteamStandIn.Raise(new Steamworks.GameRichPresenceJoinRequested_t { m_rgchConnect = "-invite:" + team });
            _host.Wait(Engine.FrameTime);
        }

        public void Leave(string name)
        {
            _clients[name].Disconnect();
            _host.Wait(Engine.FrameTime);
        }
    }
}
