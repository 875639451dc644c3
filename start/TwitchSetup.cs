using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Twitch;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

namespace Start
{
    /// <summary>
    /// The Twitch parts of the start: the Twitch stand-in beside the backend, with the game's
    /// application registered there (the backend hands its id and secret to the clients), and the
    /// Twitch objects of the lobby scene and of the game server's scene, whose addresses point at
    /// the stand-in as their inspectors would point at Twitch.
    /// </summary>
    public static class TwitchSetup
    {
        public static TwitchServer Server { get; private set; }

        public static void Start(Host host)
        {
            Server?.Stop();
            Server = new TwitchServer { BrowserUser = host.Settings.TwitchUser };
            Server.RedirectUri = "http://localhost:" + Port(host.Settings.TwitchRedirectPort) + "/ff/";
            Server.Start(Port(host.Settings.TwitchPort), Port(host.Settings.TwitchIrcPort));
            host.Backend.TwitchClientId = Server.ClientId;
            host.Backend.TwitchClientSecret = Server.ClientSecret;
        }

        /// <summary>A viewer's chat line in a channel (the typed line "chat channel viewer text").</summary>
        public static void Chat(string channel, string viewer, string text)
        {
            Server.Say(channel, viewer, text);
        }

        /// <summary>
        /// The lobby's TwitchConnector with its panel and browser (the settings window's Twitch toggle
        /// reaches it through LobbyUIManager.OnConnectTwitch and LobbyScene.ConnectToTwitch).
        /// </summary>
        public static void Lobby(Transform canvas)
        {
            var connector = new GameObject("TwitchConnector").AddComponent<TwitchConnector>();
            Set(connector, "twitchApiCallHelper", connector.gameObject.AddComponent<TwitchApiCallHelper>());
            Set(connector, "twitchAuthUrl", Server.Url + "oauth2/authorize");
            Set(connector, "twitchTokenUrl", Server.Url + "oauth2/token");
            Set(connector, "twitchUsersUrl", Server.Url + "helix/users");
            Set(connector, "twitchRedirectUrl", Server.RedirectUri);
            connector.TwitchPanel = Scenes.Ui<RectTransform>("TwitchPanel", canvas).gameObject;
            connector.TwitchBrowser = connector.TwitchPanel.AddComponent<Browser>();
            connector.TwitchPanel.SetActive(false);
        }

        /// <summary>
        /// The game server's TwitchManager: one child a team, each with the chat client (TwitchIrc,
        /// holding the game's application and Twitch's addresses) and its TwitchMessageParser.
        /// </summary>
        public static void GameServer(Transform parent)
        {
            var manager = new GameObject("TwitchManager");
            manager.transform.SetParent(parent, false);
            for (var team = 0; team < 2; team++)
            {
                var child = new GameObject("Irc" + team);
                child.transform.SetParent(manager.transform, false);
                var irc = child.AddComponent<TwitchIrc>();
                irc.IrcServer = "127.0.0.1";
                irc.IrcPort = Server.IrcPort;
                irc.ApiUrl = Server.Url + "helix/";
                irc.RefreshTokenUrl = Server.Url + "oauth2/token";
                irc.ClientId = Server.ClientId;
                irc.ClientSecret = Server.ClientSecret;
                child.AddComponent<TwitchMessageParser>();
            }

            manager.AddComponent<TwitchManager>();
        }

        private static int Port(int port)
        {
            if (port != 0)
            {
                return port;
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A value the inspector sets on a [SerializeField] private field.</summary>
        private static void Set(object component, string field, object value)
        {
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
        }
    }
}
