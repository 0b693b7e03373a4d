using UnityEngine;

/// <summary>
/// The int32 display matches a 32-bit range, while SetStatsValue takes a long, so values beyond int
/// range are not representable on display.
/// </summary>
public enum GameStatsType
{
    /// <summary>
    /// Displayed as int32. Total amount of online matches played.
    /// </summary>
    OnlineMatches, 
    /// <summary>
    /// Displayed as int32. Total amount of local/offline matches played.
    /// </summary>
    OfflineMatches,
    /// <summary>
    /// Displayed as int32. Total amount of story/arcade towers completed.
    /// </summary>
    TowersCompleted,
    /// <summary>
    /// Displayed as int32/ELO. Ranked match ELO. Starts at 1000.
    /// </summary>
    RankedELO
}
