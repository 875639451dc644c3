/*
 * Shows the current price of infantry, archer, cavalry and siege weapon units. SetData reads the
 * local player's team, looks up each unit's minion declaration for that team and writes its price
 * into the matching text.
 */
using UnityEngine;
using TMPro;
using JallaRia;
using UnityEngine.UI;

public enum PurchaseType
{
    Infantry,
    Archer,
    Catapult
}
public class RightPanel : MonoBehaviour
{
    public TextMeshProUGUI InfantryCostText, ArcherCostText, CavalryCostText, SiegeWeaponCostText;

    public Transform InfantryPanel, ArcherPanel, CavalryPanel, SiegeWeaponPanel;
    
    public void SetData()
    {
        int team = CPlayerHelper.Instance.Player.PlayerServerObject.Team;
        float InfantryPrice = GameScenario.GetMinionDecleration(UnitTypes.Infantry, team).Price;
        float ArcherPrice = GameScenario.GetMinionDecleration(UnitTypes.Archer, team).Price;
        float CavalryPrice = GameScenario.GetMinionDecleration(UnitTypes.Cavalry, team).Price;
        float SiegeWeaponPrice = GameScenario.GetMinionDecleration(UnitTypes.SiegeWeapon, team).Price;

        // float.ToString follows the current culture, so 2.5 may show as 2,5.
        InfantryCostText.text = InfantryPrice.ToString();
        ArcherCostText.text = ArcherPrice.ToString();
        CavalryCostText.text = CavalryPrice.ToString();
        SiegeWeaponCostText.text = SiegeWeaponPrice.ToString();
    }
}
