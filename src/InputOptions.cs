/*
 * Serializable input tuning: a buffer time, joystick thresholds with reaction times for jump, fall
 * and sprint, a down-lock threshold, and movement, small-jump and keyboard sprint timings.
 */
using System;

[Serializable]
public class InputOptions
{
    public int inputBufferTime;
    public float verticalJoystickSensitivity = 0.2f;
    public float joystickJumpThreshold = 0.75f;
    public float joystickJumpReactionTime = 0.03f;

    public float joystickFallThreshold = 0.75f;
    public float joystickFallReactionTime = 0.03f;

    public float joystickSprintThreshold = 0.75f;
    public float joystickSprintReactionTime = 0.028f;

    /// <summary>
    /// This default is negative, while the other joystick thresholds default to positive values.
    /// </summary>
    public float joystickDownLockThreshold = -0.8f;

    public float verticalMovementThreshold;
    public float directionalInputPercent;
    public float horizontalMovementThreshold;
    public float smallJumpPressTime = 0.15f;
    public float keyboardSprintReactionTime = 0.12f;
}
