using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
    /// <summary>
    /// The HUD parts of the player's GameScene for ordering units, with the values the scene's
    /// inspector would hold: the unit price panel's four unit cards, which shake when the Commander
    /// orders that unit, each with its price text; the minion models that ResourceHelper holds; the
    /// panels of the minions' health bars, march progress and local indicators.
    /// </summary>
    public static class UnitsSetup
    {
        public static void Build(UIManager ui, Canvas canvas)
        {
            var prices = ui.RightPanel != null ? ui.RightPanel : Scenes.Ui<RightPanel>("RightPanel", canvas.transform);
            prices.InfantryPanel = Card(prices, "Infantry", ref prices.InfantryCostText);
            prices.ArcherPanel = Card(prices, "Archer", ref prices.ArcherCostText);
            prices.CavalryPanel = Card(prices, "Cavalry", ref prices.CavalryCostText);
            prices.SiegeWeaponPanel = Card(prices, "SiegeWeapon", ref prices.SiegeWeaponCostText);
            ui.RightPanel = prices;

            var models = Object.FindObjectOfType<ResourceHelper>();
            models.Infantry = Resources.Load<GameObject>(Minions + "Infantry");
            models.Archer = Resources.Load<GameObject>(Minions + "Archer");
            models.Cavalary = Resources.Load<GameObject>(Minions + "Cavalry");
            models.Default = Resources.Load<GameObject>(Minions + "Default");
            models.ExplodeBody = Resources.Load<GameObject>(Minions + "ExplodeBody");
            var siege = Resources.Load<GameObject>(Minions + "SiegeWeapon");
            models.SiegeWeapons = new List<GameObject> { siege, siege, siege, siege };

            ui.MinionProgressPanel = Scenes.Ui<MinionProgressPanel>("MinionProgressPanel", canvas.transform);
            ui.LocalIndicatorPanel = Scenes.Ui<LocalMinionIndicatorPanel>("LocalIndicatorPanel", canvas.transform);
            ui.LocalIndicatorPanel.RedIndicator = Resources.Load<GameObject>("Shared/Ui/LocalMinionIndicator");
            ui.LocalIndicatorPanel.BlueIndicator = ui.LocalIndicatorPanel.RedIndicator;
        }

        private const string Minions = "Themes/Viking/Prefabs/Minions/";

        private static Transform Card(RightPanel prices, string unit, ref TextMeshProUGUI cost)
        {
            var card = Scenes.Ui<RectTransform>(unit + "Panel", prices.transform);
            if (cost == null)
            {
                cost = Scenes.Ui<TextMeshProUGUI>(unit + "Cost", card);
            }

            return card;
        }
    }
}
