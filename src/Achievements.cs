/// <summary>
/// Lists the achievement identifiers. Members without a set value count up from zero in declaration
/// order. Blacksmith and MonsterHunter reuse the values of Kill_100_minion_equiped_diamond_armor
/// and Kill_500_minions, so a value-to-name lookup cannot tell each alias from its original.
/// </summary>
public enum Achievements {
    Commander_1_game_win,

    Upgrade_resource_until_diamond,
    Kill_100_minion_equiped_diamond_armor,
    Upgrade_oven_until_3,

    Engineer_1_game_win,

    Upgrade_tent_until_3,
    Upgrade_stable_until_4,
    Win_game_without_minion_trash,

    Armorer_1_game_win,

    Kill_100_minion_with_ballista,
    Produce_500_minion,
    Win_25_competitive_game,
    Win_game_without_take_castle_damage,

    Win_100_competitive_game,

    Blacksmith_1_game_win,

    Kill_500_minions,
    Win_game_without_buy,

    Kill_1000_minions,
    Buy_one_object,
    Create_3_cavalaries_in_a_row,
    Blacksmith = Kill_100_minion_equiped_diamond_armor,
    MonsterHunter = Kill_500_minions
}
