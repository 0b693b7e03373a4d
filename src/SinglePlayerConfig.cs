using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single player configurations settings
/// </summary>
[System.Serializable, CreateAssetMenu(fileName = "ExampleFile", menuName = "GameJolt/SinglePlayerConfig")]
public class SinglePlayerConfig : ScriptableObject {

    /// <summary>
    /// All gamemodes allowed to run when not in story mode. Are only
    /// considered if the selected story node allows random gamemodes.
    /// </summary>
    [Space(10)]
    [Header("General")]
    public List<SinglePlayerModeType> allowedGameModes;

    /// <summary>
    /// Only relevant if the story node allows arbitrary difficulties. When
    /// not in story mode we will pick an arbitrary value within the range
    /// defined by this two properties.
    /// </summary>
    public int MinDifficultyLevel = 1;
    /// <summary>
    /// Random difficulty is drawn between MinDifficultyLevel and MaxDifficultyLevel.
    /// </summary>
    public int MaxDifficultyLevel = 10;

    /// <summary>
    /// Score points to be awarded the player when the player kills a bot.
    /// </summary>
    public int KillScoreValue = 10;
    /// <summary>
    /// The actual score points the player is awarded when the bonus kill criteria is met.
    /// </summary>
    public int BonusKillScoreValue = 20;

    /// <summary>
    /// The score value awared when the player survives X seconds in a round.
    /// Regardless of the mode acutal score value.
    /// </summary>
    public int BonusSecondValue = 10;
    /// <summary>
    /// A multiplier that will be applied to the sum of two game difficulties
    /// if both are different. If they're equal then BonusDifficulutyMultiplier
    /// will not be applied.
    /// </summary>
    public int BonusDifficulutyMultiplier = 2;

    /// <summary>
    /// Sudden death single-player settings.
    /// </summary>
    [Space(10)]
    [Header("Sudden Death")]

    /// <summary>
    /// How much time the round should last before having the ending
    /// criteria evaluated.
    /// </summary>
    public int SD_PlayTimeSeconds = 30;

    /// <summary>
    /// How many enemies the player must kill in other for him (and the other bots)
    /// to spend more damage when performing moves.
    /// </summary>
    public int SD_KillsRequired = 5;

    /// <summary>
    /// Normal damage is usually around 0-20. This must be thrice the maximum
    /// amount of damage possible and then multiplied by some value to pass
    /// the normal quarter knockback value. That way the player should be thrown
    /// away.
    /// </summary>
    public int SD_Damage = 300;

    /// <summary>
    /// How much time the round should last before having the ending
    /// criteria evaluated.
    /// </summary>
    [Space(10)]
    [Header("OverPower")]
    public int OP_PlayTimeSeconds = 30;

    /// <summary>
    /// How many enemies the player must kill in other for him (and the other bots)
    /// to spend more damage when performing moves.
    /// </summary>
    public int OP_KillsRequired = 5;

    /// <summary>
    /// This HAS to be bigger than 1 otherwise it doesn't make any sense. And
    /// this value will be applied probably for three times in a tunr.
    /// </summary>
    public int OP_Damage_Miltiplier = 300;
}
