/*
 * Holds the loaded `XGameScenario` and turns its base declarations for players, minions and
 * objects into per-team values. Each static getter looks up a base entry through the singleton
 * instance, calls `Clone()`, and writes adjusted values onto the clone. Most stats are multiplied
 * by the `RuneHelper` total and then by the `DesicionGatesHelper` total for that team and
 * property, each requested with `true`. Capacity is the one value instead added from totals
 * requested with `false`. Awake runs `SetDefaults`, so every object declaration has its slots
 * built before `GetSlots` is used.
 */
using System.Collections.Generic;
using System.Linq;
using JallaRia;
using Mirror;

public class GameScenario : Singleton<GameScenario>
{
    /// <summary>
    /// This is the single source that the static getters read through
    /// `Singleton&lt;GameScenario&gt;.Instance`.
    /// </summary>
    public XGameScenario Game;

    public override void Awake()
    {
        base.Awake();
        SetDefaults();
    }

    public List<XItemSlot> GetSlots(XItemTypes type)
    {
        // The first declaration of the requested type is used. Its `Slots` list is returned as a
        // reference, so callers that edit it edit the scenario's own list.
        var item = Game.ObjectDeclarations.FirstOrDefault(x => x.Type == type);
        return item.Slots;
    }

    public static XGamePlayer GetPlayer(PlayerType type)
    {
        return Singleton<GameScenario>.Instance.Game.Players.FirstOrDefault(x => x.Type == type);
    }

    public static int GetIncome(int team)
    {
        var baseValue = Singleton<GameScenario>.Instance.Game.PassiveIncome;

        var runeIncome =
            Singleton<RuneHelper>.Instance.GetTotalForPlayers(team, ObjectProperty.PassiveIncome, "PassiveIncome", true);
        var gateIncome =
            Singleton<DesicionGatesHelper>.Instance.GetTotalForPlayers(team, ObjectProperty.PassiveIncome,
                "PassiveIncome", true);

        // For example, a passive income of 10 with a rune total of 1.2 and a gate total of 1.5
        // gives 18.0, which returns 18. `Convert.ToInt32` rounds half to even, so 12.5 becomes 12.
        var income = baseValue * runeIncome * gateIncome;
        return System.Convert.ToInt32(income);
    }

    public static XGamePlayer GetPlayerDecleration(PlayerType type, int team)
    {
        // Adjusted stats are written onto the clone rather than the entry in `Game.Players`.
        var player = Singleton<GameScenario>.Instance.Game.Players.FirstOrDefault(x => x.Type == type).Clone();

        // A type not matched below stays `Unsetted` and is still passed as the key for the move
        // speed totals.
        var currentType = XItemTypes.Unsetted;
        if (type == PlayerType.Commander)
        {
            currentType = XItemTypes.Commander;
            // Only commanders have health scaled. For example, 500 × 1.1 × 1.2 gives 660. Every
            // role, however, has move speed scaled below.
            var playerHealth =
                player.Health * Singleton<RuneHelper>.Instance.GetTotalForPlayers(team, ObjectProperty.Health,
                    currentType, true) *
                Singleton<DesicionGatesHelper>.Instance.GetTotalForPlayers(team, ObjectProperty.Health, currentType, true);
            player.Health = playerHealth;
        }
        else if (type == PlayerType.Armorer)
        {
            currentType = XItemTypes.Armorer;
        }
        else if (type == PlayerType.Blacksmith)
        {
            currentType = XItemTypes.Blacksmith;
        }
        else if (type == PlayerType.Engineer)
        {
            currentType = XItemTypes.Engineer;
        }
        
        var moveSpeed =
            player.MoveSpeed * Singleton<RuneHelper>.Instance.GetTotalForPlayers(team, ObjectProperty.MoveSpeed,
                currentType, true) *
            Singleton<DesicionGatesHelper>.Instance.GetTotalForPlayers(team, ObjectProperty.MoveSpeed, currentType, true);
        player.MoveSpeed = moveSpeed;
        return player;
    }
    /// <summary>
    /// Maps the minion `UnitTypes` to the `XItemTypes` key used for the rune and gate lookups, then
    /// builds a team-adjusted clone of that unit's base declaration.
    /// </summary>
    public static XUnit GetMinionDecleration(UnitTypes type, int team)
    {
        var objectType = XItemTypes.Unsetted;
        if (type==UnitTypes.Infantry)
        {
            objectType = XItemTypes.Infantry;
        }
        else if (type==UnitTypes.Archer)
        {
            objectType = XItemTypes.Archer;
        }
        else if (type==UnitTypes.Cavalry)
        {
            objectType = XItemTypes.Cavalry;
        }
        else if (type==UnitTypes.SiegeWeapon)
        {
            objectType = XItemTypes.SiegeWeapon;
        }

        // For a type that matches no case below, `unit` stays null.
        XUnit unit= null;
        switch (type)
        {
            case UnitTypes.Infantry:
                unit= Singleton<GameScenario>.Instance.Game.Infantry.Clone();
                // `Type` is set on each clone, so the returned unit carries the requested type
                // whatever the stored template holds.
                unit.Type = UnitTypes.Infantry;
                break;
            case UnitTypes.Archer:
                unit = Singleton<GameScenario>.Instance.Game.Archer.Clone();
                unit.Type = UnitTypes.Archer;
                break;
            case UnitTypes.Cavalry:
                unit = Singleton<GameScenario>.Instance.Game.Cavalary.Clone();
                unit.Type = UnitTypes.Cavalry;
                break;
            case UnitTypes.SiegeWeapon:
                unit = Singleton<GameScenario>.Instance.Game.SiegeWeapon.Clone();
                unit.Type = UnitTypes.SiegeWeapon;
                break;
        }
        
        // Each stat is base × rune total × gate total for this team and minion type. For example,
        // a price of 100 with totals of 0.9 and 0.8 becomes 72.
        var price = unit.Price *
                    Singleton<RuneHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Price, objectType, true) *
                    Singleton<DesicionGatesHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Price,
                        objectType, true);
        unit.Price = price;

        var health = unit.Health * Singleton<RuneHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Health,
                         objectType, true) *
                     Singleton<DesicionGatesHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Health,
                         objectType, true);
        unit.Health = health;

        var attackSpeed =
            unit.AttackSpeed * Singleton<RuneHelper>.Instance.GetTotalForMinions(team, ObjectProperty.AttackSpeed,
                objectType, true) *
            Singleton<DesicionGatesHelper>.Instance.GetTotalForMinions(team, ObjectProperty.AttackSpeed,
                objectType, true);
        unit.AttackSpeed = attackSpeed;
        // `Range` is scaled the same way, so range modifiers compound across runes and decision
        // gates just like health or damage.
        var range = unit.Range * Singleton<RuneHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Range,
            objectType, true) *
                    Singleton<DesicionGatesHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Range,
                        objectType, true);
        unit.Range = range;

        var moveSpeed = unit.MoveSpeed *
                        Singleton<RuneHelper>.Instance.GetTotalForMinions(team, ObjectProperty.MoveSpeed,
                            objectType, true) *
                        Singleton<DesicionGatesHelper>.Instance.GetTotalForMinions(team, ObjectProperty.MoveSpeed,
                            objectType, true);
        unit.MoveSpeed = moveSpeed;

        var damage = unit.Damage * Singleton<RuneHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Damage,
                         objectType, true) *
                     Singleton<DesicionGatesHelper>.Instance.GetTotalForMinions(team, ObjectProperty.Damage,
                         objectType, true);
        unit.Damage = damage;
        return unit;
    }

    public void SetDefaults()
    {
        // `CreateSlots` is called on each object declaration, and Awake makes this run once at
        // startup.
        foreach (var item in Game.ObjectDeclarations)
        {
            item.CreateSlots();
        }
    }

    public static XItem GetObjectDecleration(XItemTypes type, int team)
    {
        // Every upgrade level of the cloned item is rewritten in turn, using the same team and
        // type for all of its lookups.
        var item = Singleton<GameScenario>.Instance.Game.ObjectDeclarations.FirstOrDefault(x => x.Type == type).Clone();
        foreach (var upgrade in item.Upgrades)
        {
            var price = upgrade.Price *
                        Singleton<RuneHelper>.Instance.GetTotalForObjects(team, ObjectProperty.Price, type, true) *
                        Singleton<DesicionGatesHelper>.Instance.GetTotalForObjects(team, ObjectProperty.Price,
                            type, true);
            upgrade.Price = price;
            var upgradeCost = upgrade.UpgradeCost *
                              Singleton<RuneHelper>.Instance.GetTotalForObjects(team, ObjectProperty.UpgradeCost,
                                  type, true) *
                              Singleton<DesicionGatesHelper>.Instance.GetTotalForObjects(team,
                                  ObjectProperty.UpgradeCost, type, true);
            upgrade.UpgradeCost = upgradeCost;
            // Capacity is additive: the totals are requested with `false` and summed. For example,
            // 4 + 1 + 0 gives 5, and `Convert.ToInt32` rounds any fractional result.
            var capacity = upgrade.Capacity + Singleton<RuneHelper>.Instance.GetTotalForObjects(team,
                               ObjectProperty.Capacity,
                               type, false) +
                           Singleton<DesicionGatesHelper>.Instance.GetTotalForObjects(team,
                               ObjectProperty.Capacity, type, false);
            upgrade.Capacity = System.Convert.ToInt32(capacity);

            // Interaction time is multiplied like price, so the combined multiplier sets how much
            // longer or shorter an interaction takes at each level.
            var time = upgrade.InteractionTime * Singleton<RuneHelper>.Instance.GetTotalForObjects(team,
                           ObjectProperty.InteractionTime,
                           type, true) *
                       Singleton<DesicionGatesHelper>.Instance.GetTotalForObjects(team, ObjectProperty.InteractionTime,
                           type, true);
            upgrade.InteractionTime = time;

            var damage = upgrade.Damage *
                         Singleton<RuneHelper>.Instance.GetTotalForObjects(team, ObjectProperty.Damage, type, true) *
                         Singleton<DesicionGatesHelper>.Instance.GetTotalForObjects(team, ObjectProperty.Damage, type, true);
            upgrade.Damage = damage;
            
        }

        return item;
    }
}
