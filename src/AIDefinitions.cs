/*
 * Groups named numeric thresholds for AI decisions into serializable classes. AIDefinitions
 * bundles one instance each of the damage, distance, desirability, health, speed and orientation
 * scales. AIAdvancedOptions and its nested AIReactionParameters hold timing, weighting and filter
 * switches. Every field is a public value with an inline default, so Unity can serialize and edit
 * it, and no method here reads or checks the values.
 */
using System;
using UnityEngine;

[Serializable]
public class AIDefinitions
{
    public DamageDefinitions damage;
    
    public DistanceDefinitions distance;
    
    public DesirabilityDefinitions desirability;

    public HealthDefinitions health;

    public SpeedDefinitions speed;

    public OrientationDefinitions orientation;
}

[Serializable]
public class DamageDefinitions
{
    public float veryWeak = 1.0f;
    
    public float weak = 4.0f;

    public float medium = 8.0f;

    public float strong = 12.0f;

    public float veryStrong = 15.0f;
}

[Serializable]
public class DistanceDefinitions
{
    public float veryClose = 0.10f;

    public float close = 2.5f;

    public float mid = 5.0f;
    
    public float far = 7.5f;
    
    public float veryFar = 10.0f;
}

/// <summary>
/// Each default is the matching DistanceDefinitions default divided by veryFar, for example close
/// 2.5 / 10 = 0.25 and veryClose 0.10 / 10 = 0.01.
/// </summary>
[Serializable]
public class NormalizedDistanceDefinitions
{
    public float veryClose = 0.01f;

    public float close = 0.25f;
    
    public float mid = 0.50f;
    
    public float far = 0.75f;
    
    public float veryFar = 1.0f;
}

/// <summary>
/// Scores rise from 0 for the worst choice to 1 for the best, so a higher value means more
/// desirable.
/// </summary>
[Serializable]
public class DesirabilityDefinitions
{
    public float theWorstOption = 0.0f;
    
    public float veryUndesirable = 0.15f;
    
    public float undesirable = 0.3f;

    public float notBad = 0.45f;

    public float desirable = 0.6f;

    public float veryDesirable = 0.8f;
    
    public float theBestOption = 1.0f;
}

/// <summary>
/// Health is a fraction of full, with 1 healthy and 0 dead, and the wound levels step down between
/// them.
/// </summary>
[Serializable]
public class HealthDefinitions
{
    public float dead = 0.0f;
    
    public float healthy = 1.0f;
    
    public float scratched = 0.9f;
    
    public float lightlyWounded = 0.8f;
    
    public float moderatelyWounded = 0.6f;
    
    public float seriouslyWounded = 0.4f;

    public float criticallyWounded = 0.2f;
    
    public float almostDead = 0.1f;
}

[Serializable]
public class AIAdvancedOptions
{
    public float timeBetweenPathCalculations = 0.05f;

    public float timeBetweenActions = 0.05f;

    /// <summary>
    /// This field has no initializer, so it starts at 0, unlike the two intervals above.
    /// </summary>
    public float timeBetweenDecisions;

    public float aggressiveness = 0.5f;

    public float ruleCompliance = 0.9f;

    public float comboEfficiency = 1.0f;

    public AIAttackDesirabilityCalculation attackDesirabilityCalculation = AIAttackDesirabilityCalculation.Max;

    public AIReactionParameters reactionParameters = new AIReactionParameters();

    public AIDesirability defaultDesirability;

    public float movementDuration = 0.1f;

    public bool playRandomMoves = false;

    public int buttonSequenceInterval = 1;

    /// <summary>
    /// With these defaults a jump node costs 1.2 times a ground node and a double jump costs 1.5
    /// times.
    /// </summary>
    public float groundNodeCost = 1.0f;

    public float jumpNodeCost = 1.2f;

    public float doubleJumpCost = 1.5f;
}

[Serializable]
public class AIReactionParameters {
    public bool attackWhenEnemyIsBlocking = true;

    public bool attackWhenEnemyIsDown;

    public bool stopBlockingWhenEnemyIsStunned = true;

    public bool inputWhenBlocking = true;

    public bool inputWhenStunned = true;

    public bool inputWhenDown;

    public bool enableAttackTypeFilter = true;

    public bool enableAttackSpeedFilter;

    public bool enableRageFilter = true;

    public bool enableDistanceFilter = true;

    public bool enableDamageFilter = true;

    public bool enableHitConfirmTypeFilter = true;

    public bool enableHitTypeFilter = true;

    public bool enableOrientationFilter = true;
}

[Serializable]
public class SpeedDefinitions
{
    public float verySlow = 0.5f;

    public float slow = 1.0f;

    public float normal = 3.0f;

    public float fast = 5.0f;

    public float veryFast = 7.0f;

}

/// <summary>
/// Angles are in degrees, with forward at 0, up at 90, back at 180 and down at 270.
/// </summary>
[Serializable]
public class OrientationDefinitions
{
    public float forward = 0.0f;

    public float back = 180.0f;

    public float up = 90.0f;

    public float down = 270.0f;

    public float backUp = 135.0f;

    public float backDown = 215.0f;
    
    public float forwardUp = 45.0f;
    
    public float forwardDown = 315.0f;
}
