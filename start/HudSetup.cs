/*
 * Adds the Commander's buy menu, a notification helper and the debug, ping and stats displays to a
 * GameScene canvas, and stores them on the UIManager. The buy menu is built, filled and then
 * hidden, and it goes into the manager's _buyMenu field through GameSceneSetup.Set. The stats
 * panel is linked to the ping panel made just before it.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// More of GameScene's HUD as its inspector held it: the Commander's buy menu (its button, and one button a
    /// purchasable object of the scenario), the NotificationHelper with its message prefab, and the debug panel
    /// with the ping and stats displays.
    /// </summary>
    public static class HudSetup
    {
        public static void Build(UIManager ui, Canvas canvas)
        {
            Button("BuyButton", canvas.transform, ui.OpenBuyMenu);
            var menu = Scenes.Ui<RectTransform>("BuyMenu", canvas.transform).gameObject;
            // Makes one button per purchasable declaration in the scenario at build time. Each
            // lambda captures its own loop item, so a button named Buy plus a type calls BuyItem
            // with that type.
            foreach (var item in GameServerSetup.Scenario().ObjectDeclarations.Where(x => x.IsPurchasable))
            {
                Button("Buy" + item.Type, menu.transform, () => ui.BuyItem(item.Type));
            }

            Button("CloseBuyButton", menu.transform, ui.CloseBuyMenu);
            menu.SetActive(false);
            GameSceneSetup.Set(ui, "_buyMenu", menu);

            // This object is created at the scene root, outside the canvas. Its message prefab
            // comes from Resources, which returns null if the path is missing.
            var notifications = new GameObject("NotificationHelper").AddComponent<NotificationHelper>();
            notifications.Obj = Resources.Load<GameObject>("Shared/Ui/MessagePanel");
            notifications.SuccessColor = Color.green;
            notifications.ErrorColor = Color.red;
            notifications.InfoColor = Color.white;

            var debug = Scenes.Ui<GameSceneDebugPanel>("DebugPanel", canvas.transform);
            debug.CastleText = Scenes.Ui<TextMeshProUGUI>("CastleText", debug.transform);
            debug.ObjectText = Scenes.Ui<TextMeshProUGUI>("ObjectText", debug.transform);
            debug.PlayerText = Scenes.Ui<TextMeshProUGUI>("PlayerText", debug.transform);
            debug.MinionText = Scenes.Ui<TextMeshProUGUI>("MinionText", debug.transform);
            debug.DescriptionText = Scenes.Ui<TextMeshProUGUI>("DescriptionText", debug.transform);
            debug.gameObject.SetActive(false);
            ui.DebugPanel = debug.gameObject;
            ui.PingPanel = Scenes.Ui<NetworkPingDisplay>("PingPanel", canvas.transform);
            ui.StatPanel = Scenes.Ui<StatHelper>("StatPanel", canvas.transform);
            ui.StatPanel.Graphy = Scenes.Ui<RectTransform>("Graphy", ui.StatPanel.transform).gameObject;
            // PingPanel must already be assigned, as it is two lines up; both fields then hold the
            // same component.
            ui.StatPanel.Ping = ui.PingPanel;
        }

        private static void Button(string name, Transform parent, UnityEngine.Events.UnityAction call)
        {
            Scenes.Ui<Button>(name, parent).onClick.AddPersistentListener(call);
        }
    }
}
