using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// What each scene would hold: its root objects and components, with the values that the
    /// scene's inspector would have set.
    /// </summary>
    public class Scenes
    {
        public const string Splash = "SplashScene";
        public const string Lobby = "LobbyScene";
        public const string Game = "GameScene";

        private readonly Host _host;

        public Scenes(Host host)
        {
            _host = host;
        }

        public void Register()
        {
            SceneManager.Register(Splash, () => Build(Splash, BuildSplash));
            SceneManager.Register(Lobby, () => Build(Lobby, LobbySceneSetup.Build));
            SceneManager.Register(Game, () => Build(Game, GameSceneSetup.Build));
        }

        private static void Build(string name, Action build)
        {
            Console.WriteLine("[scene] " + name);
            build();
        }

        /// <summary>
        /// The singletons that live across scenes (DontDestroyOnLoad), made once at boot.
        /// </summary>
        public void CreatePersistent()
        {
            var root = new GameObject("Persistent");
            UnityEngine.Object.DontDestroyOnLoad(root);
            root.AddComponent<SteamManager>();
            root.AddComponent<EventManager>();
            var player = root.AddComponent<CPlayerHelper>();
            player.Player = new PlayerData();
            player.Lobby = new LobbyData();
            player.Game = new GameData();
            player.Twitch = new TwitchData();
            root.AddComponent<WebApi>().ProxyUrl = _host.Backend.Url + "proxy";
            root.AddComponent<LocalizationHelper>();
            root.AddComponent<ScreenManager>();
            LobbySceneSetup.CreateServer(_host);
        }

        private void BuildSplash()
        {
            ForgetDestroyedSubscribers();
            var login = new GameObject("Login").AddComponent<LoginHelper>();
            login.ProgressBar = Ui<Image>("ProgressBar");
            login.LoadingText = Ui<TextMeshProUGUI>("LoadingText");
        }

        /// <summary>
        /// The game comes back to SplashScene after destroying its "Scripts" objects, so the client's events
        /// start anew with a new EventManager. Here the process's one EventManager is the lobby server's too
        /// and stays: the client's objects that are gone lose their subscriptions instead.
        /// </summary>
        private static void ForgetDestroyedSubscribers()
        {
            foreach (var field in typeof(EventManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                         .Where(x => typeof(IDictionary).IsAssignableFrom(x.FieldType)))
            {
                var table = (IDictionary)field.GetValue(EventManager.Instance);
                foreach (var key in table.Keys.Cast<object>().ToList())
                {
                    var subscriptions = ((IDictionary)table[key]).Values.Cast<object>();
                    if (subscriptions.Any(x => x.GetType().GetProperty("Action").GetValue(x) is Delegate d && d.Target is UnityEngine.Object o && o == null))
                    {
                        table.Remove(key);
                    }
                }
            }
        }

        public static T Ui<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }

            return go.AddComponent<T>();
        }
    }
}
