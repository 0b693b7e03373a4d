/*
 * Input button ids with explicit values. 0 to 9 run in sequence, then Dash jumps to 16, so 10 to
 * 15 are unassigned.
 */
using UnityEngine;

public enum InputButton
{
    Forward = 0,
    Back = 1,
    Up = 2,
    Down = 3,
    ButtonA = 4,
    ButtonB = 5,
    Jump = 6,
    Pause = 7,
    RageL = 8,
    RageR = 9,
    Dash = 16,
    CstickBack = 17,
    CstickForward = 18,
    CstickUp = 19,
    CstickDown = 20,
    DpadUp = 21,
    DpadDown = 22,
    DpadLeft = 23,
    DpadRight = 24
}
