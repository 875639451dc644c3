using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The lobby's two roles. The lobby server is started at boot as its deployment starts it: lobby.json
    /// beside it in the working folder, its scene's LobbyNetworkManager (IsClient false) with the server
    /// helpers, kept across the client's scene loads (DontDestroyOnLoad) as its own process would be.
    /// LobbyScene is the player's side: the client LobbyNetworkManager (IsClient true), the lobby UI,
    /// the party slots and the client helpers, with the values its inspector would hold.
    /// Where the code keeps one instance per process (LobbyNetworkManager.Instance, Singleton&lt;T&gt;,
    /// WebApi, EventManager) the order of creation decides: the server is made at boot, the client
    /// later in LobbyScene, so LobbyNetworkManager.Instance is the client's manager (the invite's
    /// ForInvite belongs to it), and the server helpers and the client helpers are of distinct types.
    /// </summary>
    public static class LobbySceneSetup
    {
        public const int Seats = 4;

        public static void CreateServer(Host host)
        {
            // The deployment places lobby.json (shipped under Resources) beside the server, with the
            // port this machine's lobby listens on; the backend's LobbyData names the same address.
            var lobby = JObject.Parse(File.ReadAllText(Path.Combine(Resources.Root, "lobby.json")));
            lobby["Port"] = host.Settings.LobbyPort;
            File.WriteAllText("lobby.json", lobby.ToString());
            File.Copy(Path.Combine(Resources.Root, "bot_names.json"), "bot_names.json", true);
            host.Backend.LobbyAddress = (string)lobby["Server"];

            // The lobby server's WebApi holds the backend's address in its scene (it never asks the
            // proxy); the process has one WebApi, so it is given that address.
            Singleton<WebApi>.Instance.ExecUrl = host.Backend.Url + "api";

            var root = new GameObject("LobbyServer");
            UnityEngine.Object.DontDestroyOnLoad(root);
            var manager = root.AddComponent<LobbyNetworkManager>();
            manager.IsClient = false;
            manager.TestLobbyRooms = new List<LobbyRoom>();
            manager.TestGameRooms = new List<GameRoom>();
            root.AddComponent<LobbyHelper>();
            root.AddComponent<MatchHelper>();
            root.AddComponent<GameRoomHelper>();
            root.AddComponent<LobbyMerger>();
            root.AddComponent<RuneHelper>();
            root.AddComponent<FakeNameHelper>();
        }

        public static void Build()
        {
            // The client's manager lives in the scene (the stand-in's NetworkManager is not kept across
            // loads), so it needs no DestroyContainer: a game server's GameNetworkManager.Start destroys
            // every DestroyContainer in the process, which in its own process would not reach the client.
            var scripts = new GameObject("LobbyScripts");
            var manager = scripts.AddComponent<LobbyNetworkManager>();
            manager.IsClient = true;
            manager.TestLobbyRooms = new List<LobbyRoom>();
            manager.TestGameRooms = new List<GameRoom>();
            scripts.AddComponent<CRuneHelper>();
            scripts.AddComponent<CShopHelper>();
            scripts.AddComponent<LoadingHelper>();

            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            var parent = canvas.transform;

            var scene = Scenes.Ui<LobbyScene>("LobbyScene", parent);
            scene.ReadyImages = new List<RectTransform>();
            scene.InviteButtons = new List<RectTransform>();
            for (var i = 0; i < Seats; i++)
            {
                var slot = new GameObject("Slot" + i).AddComponent<LobbySlotContainer>();
                slot.Index = i;
                slot.transform.position = new Vector3(i * 2f - 3f, 0f, 0f);

                var panel = Scenes.Ui<Image>("NickNamePanel" + i, parent).gameObject.AddComponent<PlayerNickNamePanel>();
                panel.Index = i;
                panel.NickNameText = Scenes.Ui<TextMeshProUGUI>("NickName" + i, panel.transform);
                panel.LeaderImage = Scenes.Ui<Image>("Leader" + i, panel.transform);
                panel.KickButton = Scenes.Ui<Button>("Kick" + i, panel.transform).gameObject;

                scene.ReadyImages.Add(Scenes.Ui<RectTransform>("Ready" + i, parent));
                var invite = Scenes.Ui<RectTransform>("Invite" + i, parent);
                invite.gameObject.AddComponent<Button>();
                scene.InviteButtons.Add(invite);
            }

            scene.WinText = Scenes.Ui<TextMeshProUGUI>("WinText", parent);
            scene.ReadyButton = Scenes.Ui<Button>("ReadyButton", parent);
            scene.PlayButton = Scenes.Ui<Button>("PlayButton", parent);
            scene.PrivateGameButton = Scenes.Ui<Button>("PrivateGameButton", parent);

            var mainMenu = Scenes.Ui<MainMenu>("MainMenu", parent);
            var bottom = Scenes.Ui<BottomPanel>("BottomPanel", mainMenu.transform);
            Set(bottom, "_characterText", Scenes.Ui<TextMeshProUGUI>("CharacterText", bottom.transform));
            Set(bottom, "_themeText", Scenes.Ui<TextMeshProUGUI>("ThemeText", bottom.transform));
            bottom.ArrowL = Scenes.Ui<Button>("ArrowL", bottom.transform).gameObject;
            bottom.ArrowR = Scenes.Ui<Button>("ArrowR", bottom.transform).gameObject;
            bottom.ThemeSelectionButtons = new List<Button>();
            bottom.NotificationPanel = Scenes.Ui<RectTransform>("NotificationPanel", bottom.transform).gameObject;
            Scenes.Ui<TextMeshProUGUI>("Notification", bottom.NotificationPanel.transform);
            bottom.NotificationPanel.SetActive(false);
            mainMenu._bottomPanel = bottom;
            mainMenu._topPanel = Scenes.Ui<TopPanel>("TopPanel", mainMenu.transform);
            mainMenu.Rune1 = MainScreenRune("Rune1", mainMenu.transform);
            mainMenu.Rune2 = MainScreenRune("Rune2", mainMenu.transform);
            var modes = new List<Button>();
            foreach (var mode in new[] { "PVP", "PVE", "Tutorial", "Private" })
            {
                modes.Add(Scenes.Ui<Image>(mode + "Button", mainMenu.transform).gameObject.AddComponent<Button>());
            }

            Set(mainMenu, "_gameModeButtons", modes);
            mainMenu._tutorialButton = modes[(int)GameTypes.Tutorial];

            var privateGame = Scenes.Ui<PrivateGamePanel>("PrivateGamePanel", parent);
            privateGame._mainWindow = Scenes.Ui<UIWindow>("PrivateMain", privateGame.transform);
            privateGame._createWindow = Scenes.Ui<UIWindow>("PrivateCreate", privateGame.transform);
            privateGame.codeText = Scenes.Ui<TMP_InputField>("RoomCode", privateGame.transform);
            privateGame.gameObject.SetActive(false);

            var difficulty = Scenes.Ui<DifficultyPanel>("DifficultyPanel", parent);
            Set(difficulty, "_easyButton", Scenes.Ui<Button>("Easy", difficulty.transform));
            Set(difficulty, "_regularButton", Scenes.Ui<Button>("Regular", difficulty.transform));
            Set(difficulty, "_hardButton", Scenes.Ui<Button>("Hard", difficulty.transform));
            difficulty.gameObject.SetActive(false);

            var exit = Scenes.Ui<UIWindow>("ExitPanel", parent);
            exit.gameObject.SetActive(false);

            var party = Scenes.Ui<PartyPanel>("PartyPanel", parent);
            Set(party, "_membersText", Scenes.Ui<TextMeshProUGUI>("PartyMembers", party.transform));

            var ui = Scenes.Ui<LobbyUIManager>("LobbyUIManager", parent);
            ui._mainMenu = mainMenu;
            ui.PartyPanel = party;
            ui.PrivateGamePanel = privateGame;
            ui._difficultyPanel = difficulty;
            ui._displayButtons = new List<LobbyButton>();
            Set(ui, "_exitPanel", exit);
            Set(ui, "_readyButton", scene.ReadyButton);
        }

        /// <summary>A rune slot of the main screen: it opens the rune window and shows the preset.</summary>
        private static CRune MainScreenRune(string name, Transform parent)
        {
            var rune = Scenes.Ui<Image>(name, parent).gameObject.AddComponent<CRune>();
            rune.ForMainScreen = true;
            return rune;
        }

        /// <summary>A value the inspector sets on a [SerializeField] private field.</summary>
        private static void Set(object component, string field, object value)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(component, value);
                    return;
                }
            }

            throw new MissingFieldException(component.GetType().Name, field);
        }
    }
}
