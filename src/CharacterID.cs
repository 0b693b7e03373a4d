/*
 * Numeric ids for characters and their variants. The values 0 through 29 are each used once, so
 * casting to and from int is one-to-one.
 */
using UnityEngine;

public enum CharacterID
{
    hawk = 0,
    hawk_robohawk = 1,
    hawk_american_eagle = 2,
    hawk_plague = 3,
    drifter,
    wrestler,
    monkey,
    monkey_apunaut,
    monkey_pimp,
    monkey_postapu,
    walrus,
    walrus_franky,
    walrus_tiki,
    walrus_undead,
    frog,
    frog_mecha,
    frog_mexican,
    frog_shark,
    cat,
    cat_demon,
    cat_druid,
    cat_insect,
    hedgehog,
    hedgehog_post_rat,
    hedgehog_rocker,
    hedgehog_sea_monster,
    snake_lady = 27,
    cameo = 28,
    /// <summary>
    /// RANDOM takes 26, which fills the gap between hedgehog_sea_monster (25) and snake_lady (27).
    /// </summary>
    RANDOM = 26,
    deadcells = 29,
}
