using UnityEngine;

/// <summary>
/// Reordering changes the implicit value of each layout that follows.
/// </summary>
public enum ControllerFonts
{
    Xbox,
    PS4,
    Keyboard,
    GameCube,
    KeyboardSecondary,
    SwitchHandheld,
    SwitchMiniL,
    SwitchPro,
    SwitchMiniR,
    SwitchDual,
    /// <summary>
    /// No controller font applies (a keyboard being remapped).
    /// </summary>
    NA
}
