/*
 * Serializable physics tuning: ray counts, skin width, step height, slope limit, fall delay,
 * ledge-grab settings, jump easing, landing particles and meteor cancel settings.
 */
using System;

[Serializable]
public class PhysicsOptions
{
    public int horizontalRayCount = 6;
    public int verticalRayCount = 4;
    public float skinWidth = 0.015f;
    public float stepHeight = 0.3f;
    public float maxSlopeAngle = 60f;
    public float speedPercentToFallDown;
    public int fallDelay = 4;

    public float ledgeGrabOffsetX = 0.7f;
    public float ledgeGrabBackwardsMultiplier = 0.4f;
    public int ledgeGrabHitFrameTimeout = 55;

    public CharacterMovement.EaseType jumpEaseType;

    public ParticleInfo landHeavyParticles;
    public ParticleInfo landSoftParticles;

    /// <summary>
    /// Meteor cancel is enabled by default, and the angle, frame and penalty fields that follow
    /// tune it.
    /// </summary>
    public bool meteorCancelEnabled = true;
    public float meteorCancelAngle = 35;
    public int meteorCancelAfterFrames = 6;
    public int meteorCancelJumpPenalty = 40;
}
