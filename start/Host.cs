using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Backend;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// Does the engine host's part: starts the backend stand-in, supplies the scenes, loads the
    /// first one and runs the frame loop and the typed actions.
    /// </summary>
    public class Host
    {
        public readonly Settings Settings;
        public readonly BackendServer Backend = new BackendServer();
        public readonly RemotePlayers Remotes;

        public Host(Settings settings)
        {
            Settings = settings;
            Remotes = new RemotePlayers(this);
        }

        public bool QuitRequested => Engine.QuitRequested;

        public void Boot()
        {
            Engine.Reset();
            HttpInFlight.Watch();
            Backend.LobbyPort = Settings.LobbyPort;
            Backend.PlayedTutorial = Settings.PlayedTutorial;
            // The deployment starts a game server (-game:<id>) when the backend is asked to, on the frame loop.
            Backend.ServerExecuteRequested += gameId => Battlehub.Dispatcher.Dispatcher.Current.BeginInvoke(() => GameServerSetup.Start(this, gameId));
            Backend.Start(Settings.BackendPort);
            TwitchSetup.Start(this);
            // The first scene loads once the backend answers.
            using (var probe = new HttpClient())
            {
                probe.GetStringAsync(Backend.Url + "proxy").Wait();
            }

            var scenes = new Scenes(this);
            scenes.Register();
            scenes.CreatePersistent();
            SceneManager.LoadScene(Scenes.Splash);
        }

        public void Stop()
        {
            Backend.Stop();
            TwitchSetup.Server?.Stop();
            Engine.Reset();
            Mirror.NetworkClient.Reset();
            DG.Tweening.DOTween.KillAll();
            // A gamepad that a press connected goes with this machine.
            var gamepad = InputSystem.GetDevice<Gamepad>();
            if (gamepad != null)
            {
                InputSystem.RemoveDevice(gamepad);
            }
        }

        /// <summary>
        /// Game time passes frame by frame, faster than real time; before each frame the HTTP
        /// requests in flight are given up to ten seconds of real time to be answered, and for a
        /// second after an answer frames keep to real time while the reply is handled.
        /// </summary>
        public void Wait(float seconds)
        {
            var frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
            for (var i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                for (var waited = 0; HttpInFlight.Count > 0 && waited < 10000; waited += 5)
                {
                    Thread.Sleep(5);
                }

                Engine.Step();
                var recent = DateTime.UtcNow - HttpInFlight.LastAnswer < TimeSpan.FromSeconds(1);
                Thread.Sleep(recent ? (int)(Engine.FrameTime * 1000) : 1);
            }
        }

        /// <summary>
        /// Waits up to a span of game time for a condition; true when it held.
        /// </summary>
        public bool WaitFor(Func<bool> condition, float seconds)
        {
            for (var t = 0f; t < seconds; t += Engine.FrameTime)
            {
                if (condition())
                {
                    return true;
                }

                Wait(Engine.FrameTime);
            }

            return condition();
        }

        public void Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }

            if (words[0] is "as" or "accept" or "play" or "leave" && !Remotes.Has(words[1]))
            {
                Console.WriteLine("no player " + words[1]);
                return;
            }

            switch (words[0])
            {
                case "click":
                    Click(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                    break;
                case "press":
                    Press(words[1], words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 0f,
                        words.Length > 3 ? float.Parse(words[3], CultureInfo.InvariantCulture) : 1f);
                    break;
                case "wait":
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "chat":
                    TwitchSetup.Chat(words[1], words[2], string.Join(" ", words.Skip(3)));
                    break;
                case "join":
                    Remotes.Join(words[1], words.Length > 2 && words[2] == "own");
                    break;
                case "as":
                    Remotes.As(words[1], words[2], words.Skip(3).ToArray());
                    break;
                case "accept":
                    Remotes.Accept(words[1]);
                    break;
                case "play":
                    Remotes.Play(words[1]);
                    break;
                case "leave":
                    Remotes.Leave(words[1]);
                    break;
                case "steam":
                    // Steam sends a callback, e.g. `steam IPCFailure` (IPCFailure_t).
                    var callback = typeof(Steamworks.SteamStandIn).Assembly.GetType("Steamworks." + words[1] + "_t");
                    if (callback == null)
                    {
                        Console.WriteLine("no Steam callback " + words[1]);
                        break;
                    }

                    typeof(Steamworks.SteamStandIn).GetMethod("Raise").MakeGenericMethod(callback).Invoke(null, new[] { Activator.CreateInstance(callback) });
                    Wait(Engine.FrameTime);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("unknown action: " + line);
                    break;
            }
        }

        /// <summary>
        /// A click on a button wired to a public method of the scene's component of that type (or a subclass), or
        /// on an item of that component's context menu; `Name/Type.Method` reaches the one on the object whose path
        /// (as GameObject.Find takes it, e.g. `Castle1/Walls/Wall0`) starts with Name.
        /// </summary>
        public void Click(string target, string argument)
        {
            var dot = target.LastIndexOf('.');
            var slash = target.LastIndexOf('/', dot);
            var objectName = target.Substring(0, Math.Max(slash, 0));
            var typeName = target.Substring(slash + 1, dot - slash - 1);
            var methodName = target.Substring(dot + 1);
            var component = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .FirstOrDefault(x => PathOf(x.transform).StartsWith(objectName) && Is(x.GetType(), typeName));
            if (component == null)
            {
                Console.WriteLine("no " + target.Substring(0, dot) + " in the scene");
                return;
            }

            // A public method wired to a button, or an item of the component's context menu.
            var given = argument == null ? 0 : 1;
            var method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == methodName && (x.IsPublic || x.IsDefined(typeof(ContextMenu), true)) &&
                                     x.GetParameters().Count(p => !p.IsOptional) <= given && x.GetParameters().Length >= given);
            if (method == null)
            {
                Console.WriteLine("no " + target + " on " + component.name);
                return;
            }

            var args = method.GetParameters()
                .Select((p, i) => i < given ? Convert(argument, p.ParameterType) : p.DefaultValue).ToArray();
            Call(method, component, args);
        }

        private static bool Is(Type type, string name) => type != null && (type.Name == name || Is(type.BaseType, name));

        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>
        /// Calls a handler of the game and lets a frame pass; as the engine does for a button's handler (and a
        /// server for a Command), an error is logged and the game goes on. A remote client's call sends its Commands
        /// through its own connection.
        /// </summary>
        internal void Call(MethodInfo method, object target, object[] args, Mirror.RemoteClient caller = null)
        {
            try
            {
                if (caller != null)
                {
                    caller.Call(() => method.Invoke(target, args));
                }
                else
                {
                    method.Invoke(target, args);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }

            Wait(Engine.FrameTime);
        }

        internal static object Convert(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }

            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A key, button or axis held for a span of game time (one frame by default); an axis at
        /// the given value (1 by default, -1 the other way).
        /// </summary>
        public void Press(string name, float seconds, float value = 1f)
        {
            if (name == "ButtonSouth" || Dpad.ContainsKey(name))
            {
                PressGamepad(name, seconds);
                return;
            }

            Input.SetKey(name, value > 0);
            Input.SetAxis(name, value);
            Wait(Math.Max(seconds, Engine.FrameTime));
            Input.SetKey(name, false);
            Input.SetAxis(name, 0f);
            Wait(Engine.FrameTime);
        }

        /// <summary>The d-pad's directions, bound to the PlayerInput's Navigate action.</summary>
        private static readonly Dictionary<string, Vector2> Dpad = new Dictionary<string, Vector2>
        {
            ["DpadUp"] = Vector2.up, ["DpadDown"] = Vector2.down, ["DpadLeft"] = Vector2.left, ["DpadRight"] = Vector2.right
        };

        /// <summary>
        /// A gamepad's d-pad (Navigate) or south button (Click), the gamepad connected at its first press. As
        /// the engine's UI input module does, the press moves the event system's selection or presses the
        /// selected button; then the scene's PlayerInput action performs, and again when let go.
        /// </summary>
        private void PressGamepad(string name, float seconds)
        {
            if (InputSystem.GetDevice<Gamepad>() == null)
            {
                InputSystem.AddDevice<Gamepad>();
            }

            var isNavigate = Dpad.TryGetValue(name, out var direction);
            var action = UnityEngine.Object.FindObjectOfType<PlayerInput>()?.actions.FindAction(isNavigate ? "Navigate" : "Click");
            try
            {
                if (isNavigate)
                {
                    EventSystem.current?.Move(direction);
                }
                else
                {
                    EventSystem.current?.Submit();
                }

                action?.Press(isNavigate ? direction : null);
            }
            catch (Exception e)
            {
                // As the engine does, an error in a handler is logged and the game goes on.
                Debug.LogException(e);
            }

            Wait(Math.Max(seconds, Engine.FrameTime));
            action?.Release();
            Wait(Engine.FrameTime);
        }
    }
}
