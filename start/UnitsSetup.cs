using TMPro;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The HUD parts of the player's GameScene for ordering units, with the values the scene's
    /// inspector would hold: the unit price panel's four unit cards, which shake when the Commander
    /// orders that unit, each with its price text.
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
        }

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
