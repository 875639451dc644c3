/*
 * Builds the Steam test panel under a given parent: a GameTestScript on the panel, its label and
 * seven buttons. Each button's click is persistently wired to a handler of that same script, and
 * each created object is stored into one of the script's non-public fields by reflection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// GameTestScript, the Steam test buttons, in the lobby scene: its label and one button per test,
    /// each wired to its handler as the scene's inspector would wire it.
    /// </summary>
    public static class GameTestSetup
    {
        public static void Build(Transform parent)
        {
            var panel = Scenes.Ui<RectTransform>("SteamTestPanel", parent);
            var test = panel.gameObject.AddComponent<GameTestScript>();
            Set(test, "label", Scenes.Ui<TextMeshProUGUI>("SteamTestLabel", panel));
            Set(test, "RunFunctions", Button("RunFunctions", panel, test.OnFunctionsButton));
            Set(test, "winAchievement", Button("WinAchievement", panel, test.OnWinButton));
            Set(test, "win100Achievement", Button("Win100Achievement", panel, test.OnMultiWinButton));
            Set(test, "loseAchievement", Button("LoseAchievement", panel, test.OnLoseButton));
            Set(test, "resetAchievement", Button("ResetAchievement", panel, test.OnResetButton));
            Set(test, "openOverlay", Button("OpenOverlay", panel, test.OnOverlayButton));
            Set(test, "openOverlayWithLobby", Button("OpenOverlayWithLobby", panel, test.OnOverlayWithLobbyButton));
        }

        private static GameObject Button(string name, Transform parent, UnityEngine.Events.UnityAction call)
        {
            var button = Scenes.Ui<Button>(name, parent);
            button.onClick.AddPersistentListener(call);
            // The field gets the button's GameObject, not its Button component.
            return button.gameObject;
        }

        private static void Set(object target, string field, object value)
        {
            // The field must be a non-public instance field found on GameTestScript's own type.
            // For a misspelt or public name, GetField returns null and SetValue then throws a
            // NullReferenceException, which stops Build.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
