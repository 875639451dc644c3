// Stand-in for Unity's scene management (UnityEngine.SceneManagement): the start supplies each scene as a build action
// (SceneManager.Register, the stand-in's own); loading drops every object not kept by DontDestroyOnLoad and builds the
// named scene at the start of the next frame. Written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static Scene s_Active = new Scene(string.Empty);

        /// <summary>The stand-in's own: the action creates the scene's objects; their Awake/OnEnable run after it returns.</summary>
        public static void Register(string name, Action build)
        {
            s_Scenes[name] = build;
        }

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!s_Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            Engine.RequestScene(sceneName, op);
            return op;
        }
    }
}
