/*
 * Presence states numbered 0 to 11, passed to SetUserRichPresence on IConsoleInterface.
 */
using UnityEngine;

public enum InGameStatus
{
    Nothing = 0,
    MainMenu = 1,
    Lobby = 2,
    PlayingPractice = 3,
    PlayingArcadeEasy = 4,
    PlayingArcadeMedium = 5,
    PlayingArcadeHard = 6,
    PlayingCouch = 7,
    PlayingRanked = 8,
    PlayingOnline = 9,
    PlayingAI = 10,
    WatchingReplay = 11,
}
