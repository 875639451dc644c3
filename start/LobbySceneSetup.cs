using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The player's pointer on the lobby's screen (the start's device, as `click` is): a typed
    /// `click Pointer.Click Name` clicks the shown button or toggle of that name, `click Pointer.Set
    /// Name value` drags that slider or picks that dropdown entry, `click Pointer.Rune id` clicks the rune button showing that rune.
    /// A control that is not shown or not interactable takes no click.
    /// </summary>
    public class Pointer : MonoBehaviour
    {
        public void Click(string name)
        {
            var target = GameObject.Find(name);
            if (target != null && target.TryGetComponent(out Toggle toggle) && toggle.interactable)
            {
                toggle.isOn = !toggle.isOn;
            }
            else if (target != null && target.TryGetComponent(out Button button) && button.interactable)
            {
                button.onClick.Invoke();
            }
            else
            {
                Console.WriteLine("pointer: no clickable " + name + " shown");
            }
        }

        public void Set(string nameAndValue)
        {
            var words = nameAndValue.Split(' ');
            var target = GameObject.Find(words[0]);
            if (target != null && target.TryGetComponent(out Slider slider))
            {
                slider.value = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (target != null && target.TryGetComponent(out TMP_Dropdown dropdown))
            {
                dropdown.value = int.Parse(words[1]);
            }
            else if (target != null && target.TryGetComponent(out TMP_InputField field))
            {
                field.text = words[1];
            }
            else
            {
                Console.WriteLine("pointer: no slider, dropdown or input field " + words[0] + " shown");
            }
        }

        /// <summary>A rune button is wired to its CRune.OnSelect.</summary>
        public void Rune(int id)
        {
            var rune = FindObjectsOfType<CRune>().FirstOrDefault(x => !x.IsBottom && !x.ForMainScreen && x.Data != null && x.Data.ID == id);
            if (rune == null || !rune.Button.interactable)
            {
                Console.WriteLine("pointer: no clickable rune " + id + " shown");
                return;
            }

            rune.OnSelect();
        }
    }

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
            root.AddComponent<Mirror.TeamInterestManagement>();
            root.AddComponent<ServerObjects>();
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
                panel.KickButton.GetComponent<Button>().onClick.AddPersistentListener(panel.OnKickClick);

                scene.ReadyImages.Add(Scenes.Ui<RectTransform>("Ready" + i, parent));
                var invite = Scenes.Ui<RectTransform>("Invite" + i, parent);
                invite.gameObject.AddComponent<Button>();
                panel.transform.position = invite.position = new Vector3(i * 2f - 3f, 1f, 0f);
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
            mainMenu.Rune1 = MainScreenRune("Rune1", bottom.transform);
            mainMenu.Rune2 = MainScreenRune("Rune2", bottom.transform);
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
            scene.ReadyButton.onClick.AddPersistentListener(ui.OnReady);
            scene.PlayButton.onClick.AddPersistentListener(ui.OnPlay);
            scene.InviteButtons.ForEach(x => x.GetComponent<Button>().onClick.AddPersistentListener(ui.OnInvite));
            foreach (var button in difficulty.GetComponentsInChildren<Button>(true))
            {
                button.onClick.AddPersistentListener(() => ui.OnSelectDifficulty(button));
            }

            Scenes.Ui<Button>("BattleButton", privateGame.transform).onClick.AddPersistentListener(ui.OnBattle);

            Set(scripts.AddComponent<AudioManager>(), "_mixer", new UnityEngine.Audio.AudioMixer());
            scripts.AddComponent<Pointer>();
            // Escape, the ChooseGameMode axis and a gamepad's UI actions (Navigate, Click, Cancel).
            // The Ready button is selected first and is the main menu's default button.
            scripts.AddComponent<EventSystem>().firstSelectedGameObject = scene.ReadyButton.gameObject;
            scripts.AddComponent<PlayerInput>().actions = new InputActionAsset(new InputAction("Navigate", InputActionType.Value),
                new InputAction("Click", InputActionType.PassThrough), new InputAction("Cancel", InputActionType.Button));
            scripts.AddComponent<InputDeviceManager>().ReadyButton = mainMenu.DefaultButton = scene.ReadyButton.gameObject.AddComponent<UISelectable>();
            Label("PlayLabel", scene.PlayButton.transform, "PLAY");
            Label("ReadyLabel", scene.ReadyButton.transform, "READY");
            ui._settingsWindow = SettingsWindow(ui, parent);
            TwitchSetup.Lobby(parent);
            Set(ui, "_runeWindow", RuneWindow(parent));
            Set(ui, "_marketWindow", MarketWindow(scripts.GetComponent<CShopHelper>(), parent));
            GameTestSetup.Build(parent);

            // Where the screen's buttons sit (a gamepad's navigation goes by position), and the main menu as the
            // window of the buttons outside any window.
            foreach (var (name, x, y) in new[] { ("PVPButton", -3, 4), ("PVEButton", -1, 4), ("TutorialButton", 1, 4), ("PrivateButton", 3, 4),
                         ("SettingsButton", 6, 4), ("ArrowL", -4, -3), ("ArrowR", -2, -3), ("Rune1", 0, -3), ("Rune2", 1, -3),
                         ("PrivateGameButton", 2, -4), ("ReadyButton", 4, -4), ("PlayButton", 6, -4), ("SteamTestPanel", -8, -4) })
            {
                GameObject.Find(name).transform.position = new Vector3(x, y, 0f);
            }

            foreach (var button in parent.GetComponentsInChildren<Button>(true).Where(x => x.GetComponentInParent<UIWindow>(true) == null))
            {
                (button.GetComponent<UISelectable>() ?? button.gameObject.AddComponent<UISelectable>()).Window = mainMenu;
            }
        }

        /// <summary>
        /// The settings window, opened by the lobby's settings button: one tab a page (General with the
        /// language dropdown and the Twitch toggle, Video with the quality toggles, Audio with the three
        /// volume sliders, Controls), each tab wired to LobbyUIManager.OnClickSettingsItem.
        /// </summary>
        private static SettingsWindow SettingsWindow(LobbyUIManager ui, Transform parent)
        {
            var settings = Scenes.Ui<SettingsWindow>("SettingsWindow", parent);
            settings.HeaderText = Label("SettingsHeader", settings.transform, "SETTINGS");
            Set(settings, "_headerText", settings.HeaderText);
            settings.ExitButton = Scenes.Ui<Image>("ExitButton", settings.transform).gameObject.AddComponent<Button>().gameObject.AddComponent<UISelectable>();

            var general = Scenes.Ui<GeneralPanel>("GeneralPanel", settings.transform);
            var languageRow = Scenes.Ui<RectTransform>("LanguageSettings", general.transform);
            var dropdown = Scenes.Ui<TMP_Dropdown>("LanguageDropdown", languageRow);
            dropdown.gameObject.AddComponent<UIDropdown>();
            dropdown.captionText = Scenes.Ui<TextMeshProUGUI>("Language", dropdown.transform);
            Set(general, "_dropDownMenu", dropdown);
            general._twitchToggle = Scenes.Ui<Toggle>("TwitchToggle", general.transform);
            general._twitchToggle.onValueChanged.AddListener(x => ui.OnConnectTwitch());
            general.TwitchButton = Scenes.Ui<Button>("TwitchButton", general.transform);
            general.TwitchButton.onClick.AddPersistentListener(settings.ConnectToTwitch);
            settings.GeneralSettings = general;

            var video = Scenes.Ui<UIWindow>("VideoPanel", settings.transform);
            Set(settings, "_videoSettings", video.gameObject.AddComponent<VideoSettings>());
            var level = 0;
            var group = video.gameObject.AddComponent<ToggleGroup>();
            foreach (var name in new[] { "LowQ", "MedQ", "HiQ" })
            {
                var toggle = Scenes.Ui<Image>(name, video.transform).gameObject.AddComponent<QualityToggle>();
                Set(toggle, "_qualityLevel", level++);
                toggle.GetComponent<Toggle>().group = group;
            }

            var audio = Scenes.Ui<AudioPanel>("AudioPanel", settings.transform);
            Set(audio, "_musicSlider", Scenes.Ui<Slider>("MusicSlider", audio.transform));
            Set(audio, "_sfxSlider", Scenes.Ui<Slider>("SfxSlider", audio.transform));
            Set(audio, "_uiSlider", Scenes.Ui<Slider>("UiSlider", audio.transform));
            Set(settings, "_audioSettings", audio);

            var controls = Scenes.Ui<UIWindow>("ControlsPanel", settings.transform);

            var items = new List<SettingsItem>();
            foreach (var (type, page) in new (ItemType, UIWindow)[] { (ItemType.General, general), (ItemType.Video, video), (ItemType.Audio, audio), (ItemType.Controls, controls) })
            {
                var item = Scenes.Ui<Image>(type.ToString(), settings.transform).gameObject.AddComponent<SettingsItem>();
                item.Type = type;
                item.Panel = page;
                Scenes.Ui<TextMeshProUGUI>(type + "Label", item.transform);
                item.gameObject.AddComponent<Button>().onClick.AddPersistentListener(() => ui.OnClickSettingsItem(item));
                page.gameObject.SetActive(false);
                items.Add(item);
            }

            Set(settings, "items", items);
            settings.gameObject.SetActive(false);

            var open = Scenes.Ui<Image>("SettingsButton", parent).gameObject.AddComponent<Button>();
            ui._displayButtons.Add(new LobbyButton { Button = open, Window = settings });
            return settings;
        }

        /// <summary>
        /// The rune window: a panel of runes per class and the special panel (filled from the rune list
        /// by the panels themselves), the two chosen-rune slots, the class name and the tooltip.
        /// </summary>
        private static RuneWindow RuneWindow(Transform parent)
        {
            var window = Scenes.Ui<RuneWindow>("RuneWindow", parent);
            window.PlayerText = Label("RunePlayerText", window.transform, null);
            window.ToolTip = Scenes.Ui<Tooltip>("ToolTip", window.transform);
            window.ToolTip.Text = Scenes.Ui<TextMeshProUGUI>("ToolTipText", window.ToolTip.transform);
            var panels = new List<RunePanel>();
            foreach (var category in new[] { RuneCategory.Commander, RuneCategory.Engineer, RuneCategory.Blacksmith, RuneCategory.Armorer })
            {
                panels.Add(RunePanel(category, window.transform));
            }

            Set(window, "_runePanels", panels);
            Set(window, "_specialPanel", RunePanel(RuneCategory.Special, window.transform));
            var bottom = Scenes.Ui<RectTransform>("RuneBottomPanel", window.transform);
            Set(window, "_bottomPanel", bottom.gameObject);
            window.SelectedRune1 = SlotRune("SelectedRune1", bottom);
            window.SelectedRune2 = SlotRune("SelectedRune2", bottom);
            window.gameObject.SetActive(false);
            return window;
        }

        private static RunePanel RunePanel(RuneCategory category, Transform parent)
        {
            var panel = Scenes.Ui<RunePanel>(category + "Runes", parent);
            panel.PanelType = category;
            panel.RuneContainer = Scenes.Ui<RectTransform>(category + "RuneContainer", panel.transform).gameObject;
            panel.CharacterIcon = Scenes.Ui<Image>(category + "Icon", panel.transform);
            return panel;
        }

        private static CRune SlotRune(string name, Transform parent)
        {
            var image = Scenes.Ui<Image>(name, parent);
            var rune = image.gameObject.AddComponent<CRune>();
            rune.IsBottom = true;
            Set(rune, "_image", image);
            return rune;
        }

        /// <summary>
        /// The costume market: the costume list (filled by CShopHelper from the costume prefab), the
        /// Home and buy-FFC buttons, and the costume viewer with its arrows.
        /// </summary>
        private static MarketWindow MarketWindow(CShopHelper shop, Transform parent)
        {
            var market = Scenes.Ui<MarketWindow>("MarketWindow", parent);
            market.HomeButton = Scenes.Ui<Image>("Home", market.transform).gameObject.AddComponent<Button>().gameObject.AddComponent<UISelectable>();
            market.BuyFFCButton = Scenes.Ui<Image>("BuyFFCButton", market.transform).gameObject.AddComponent<Button>().gameObject.AddComponent<UISelectable>();
            var panel = Scenes.Ui<MarketPanel>("MarketPanel", market.transform);
            var content = Scenes.Ui<RectTransform>("Costumes", panel.transform);
            Set(market, "_marketPanel", panel);

            var inspector = Scenes.Ui<CostumeInspectorWindow>("CostumeInspector", market.transform);
            Set(inspector, "_container", Scenes.Ui<RectTransform>("Previews", inspector.transform).gameObject);
            var preview = Scenes.Ui<Image>("Preview", inspector.transform).gameObject;
            preview.SetActive(false);
            Set(inspector, "_inspectionItem", preview);
            Set(inspector, "_rightButton", Scenes.Ui<Image>("Right", inspector.transform).gameObject.AddComponent<Button>().gameObject.AddComponent<DisableButton>());
            Set(inspector, "_leftButton", Scenes.Ui<Image>("Left", inspector.transform).gameObject.AddComponent<Button>().gameObject.AddComponent<DisableButton>());
            inspector.ExitButton = Scenes.Ui<Image>("ExitButton", inspector.transform).gameObject.AddComponent<Button>().gameObject.AddComponent<UISelectable>();
            inspector.gameObject.SetActive(false);
            Set(market, "_inspector", inspector);
            market.gameObject.SetActive(false);

            Set(shop, "_itemPrefab", Resources.Load<GameObject>("Shared/Ui/MainMenu/CostumeItem").GetComponent<CostumeItem>());
            Set(shop, "_content", content.transform);
            Set(shop, "_marketWindow", market);
            return market;
        }

        /// <summary>A text translated by key (null: the code sets the key).</summary>
        private static TextMeshProUGUI Label(string name, Transform parent, string key)
        {
            var text = Scenes.Ui<TextMeshProUGUI>(name, parent);
            text.gameObject.AddComponent<LocalizationContainer>().Key = key;
            return text;
        }

        /// <summary>A rune slot of the main screen, in the bottom panel (hidden while the rune window is shown): it opens the rune window and shows the preset.</summary>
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
