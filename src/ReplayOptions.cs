/*
 * Replay speed stepping settings, which default to 8 steps of 0.25 each.
 */
using System;

[Serializable]
public class ReplayOptions
{
    public int maxSpeedSteps = 8;
    public float speedStep = 0.25f;
}
