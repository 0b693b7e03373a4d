/*
 * States of a gameplay session; Nothing is 0, the default value.
 */
using UnityEngine;

public enum GameplayState
{
    Nothing,
    LevelLoaded,
    Playing,
    Paused,
    WantsRematch,
}
