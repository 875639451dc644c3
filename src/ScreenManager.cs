/*
 * Maps each screen to its scene name and loads that scene asynchronously; SPLASH and LOGIN share
 * one scene.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Switches the top-level screen by loading its scene.
/// </summary>
public class ScreenManager : Singleton<ScreenManager>
{
    private readonly Dictionary<Screens, string> _scenes = new Dictionary<Screens, string>
    {
        { Screens.SPLASH, "SplashScene" },
        { Screens.LOGIN, "SplashScene" },
        { Screens.LOBBY, "LobbyScene" },
        { Screens.GAME, "GameScene" }
    };

    public void Open(Screens screen)
    {
        // A screen missing from _scenes makes this lookup throw KeyNotFoundException.
        SceneManager.LoadSceneAsync(_scenes[screen]);
    }
}
