using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The HUD parts of the player's GameScene for decision gates and the surrender vote, with the
    /// values the scene's inspector would hold: the two-option gate panel (each card with its text and
    /// highlight), the unit price panel that a chosen gate refreshes, the surrender button (wired to
    /// UIManager.OnSurrender), its cooldown text and the vote window.
    /// </summary>
    public static class GatesSetup
    {
        public static void Build(UIManager ui, Canvas canvas)
        {
            var gates = Scenes.Ui<DesicionGatePanelUi>("DesicionGatesPanel", canvas.transform);
            for (var option = 0; option < 2; option++)
            {
                var card = Scenes.Ui<DesicionGatePanel>("DesicionGateCard" + option, gates.transform);
                card.Option = option;
                card.description = Scenes.Ui<TextMeshProUGUI>("DesicionGate" + option, card.transform);
                card.highlight = Scenes.Ui<Image>("Highlight" + option, card.transform).gameObject;
                card.highlight.SetActive(false);
            }

            gates.gameObject.SetActive(false);
            ui.DesicionGatesPanel = gates.gameObject;

            if (ui.RightPanel == null)
            {
                var prices = Scenes.Ui<RightPanel>("RightPanel", canvas.transform);
                prices.InfantryCostText = Scenes.Ui<TextMeshProUGUI>("InfantryCost", prices.transform);
                prices.ArcherCostText = Scenes.Ui<TextMeshProUGUI>("ArcherCost", prices.transform);
                prices.CavalryCostText = Scenes.Ui<TextMeshProUGUI>("CavalryCost", prices.transform);
                prices.SiegeWeaponCostText = Scenes.Ui<TextMeshProUGUI>("SiegeWeaponCost", prices.transform);
                ui.RightPanel = prices;
            }

            ui.SurrenderButton = Scenes.Ui<Button>("SurrenderButton", canvas.transform);
            ui.SurrenderButton.onClick.AddPersistentListener(ui.OnSurrender);
            var cooldown = Scenes.Ui<TextMeshProUGUI>("SurrenderCooldown", canvas.transform);
            cooldown.gameObject.SetActive(false);
            Set(ui, "_surrenderCooldownText", cooldown);

            var surrender = Scenes.Ui<SurrenderPanel>("SurrenderPanel", canvas.transform);
            Set(surrender, "_container", Scenes.Ui<RectTransform>("Votes", surrender.transform).gameObject);
            Set(surrender, "_timer", Scenes.Ui<Image>("VoteTimer", surrender.transform));
            Set(surrender, "_keyYes", Scenes.Ui<Image>("KeyYes", surrender.transform));
            Set(surrender, "_keyNo", Scenes.Ui<Image>("KeyNo", surrender.transform));
            surrender.gameObject.SetActive(false);
            Set(ui, "_surrenderPanel", surrender);
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
