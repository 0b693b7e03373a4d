using System;
using System.ComponentModel;

/// <summary>
/// Defines the game mode being played
/// </summary>
public enum GameMode
{
    /// <summary>
    /// Rules = two players, two lives, a 1:30 match time. If no winner arises after that time, KO point goes to the one with more lifes. Tie = remember generation SNK games?
    /// </summary>
    Stock = 0,
    /// <summary>
    /// Rules = two players, infinite lives, a 1:30 match time. If no winner arises after that time, KO point goes to the one with less damage taken. Tie = remember generation SNK games?
    /// </summary>
    Timed = 1,
    /// <summary>
    /// Rules = two players, two lives, a 1:30 match time. If no winner arises after that time, KO point goes to the one with less damage taken. Tie = remember generation SNK games?
    /// </summary>
    TimedStock = 2,
    /// <summary>
    /// Single player or co-op mode with arcade AI
    /// </summary>
    Practice = 3,
    /// <summary>
    /// Behind the scenes tutorial, this should not be enabled. Single player or co-op mode with AI
    /// </summary>
    Tutorial = 4,
    /// <summary>
    /// Single player or co-op mode, destroy as many crates/pinatas as possible
    /// </summary>
    PinataBreaker = 5,
    /// <summary>
    /// Spawns suicidal blocks and machine-gun shooting brawlers depending on tower level (1-10)
    /// </summary>
    [DescriptionAttribute("Arcade")]
    ArcadeDelaySpawn = 10,
    /// <summary>
    /// Just like the delay spawn but will have a final boss every 10 levels
    /// </summary>
    [DescriptionAttribute("Arcade")]
    ArcadeFinalBoss = 11,
    /// <summary>
    /// Online/Local matchmaking with up to 16 players, can also play 1v1 or 2v2
    /// </summary>
    Party = 12,
    /// <summary>
    /// Just 1 player in practice mode, skips all player setup selection and fighter portrait
    /// </summary>
    SinglePlayer = 13,
}
