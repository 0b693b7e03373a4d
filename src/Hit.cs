/*
 * Defines one hit of a move: its active frame window, damage, knockback force, pull-ins, grabs,
 * status effects and hurt boxes. It also holds the formulas that turn these settings into
 * knockback, freeze frames and stun time. FreezeFrames reads its limits from
 * GameplayController.GAMEPLAY_CONFIG.hitOptions, so that configuration must exist before
 * FreezeFrames is called.
 */
using System;
using UnityEngine;

[Serializable]
public class Hit : ICloneable
{
    public int activeFramesBegin;
    public int activeFramesEnds;
    public HitConfirmType hitConfirmType;
    public bool sweetSpotHit;

    public bool overrideFreezeFrames;
    public bool overrideHitEffects;
    public HitTypeOptions hitEffects;

    public float baseDamage;
    public float maxDamage;
    public float knockbackGrowth;
    /// <summary>
    /// Not serialized, so it resets to 0 on load or serialization-based cloning.
    /// </summary>
    [NonSerialized]
    public float knockBackDetorationPercent;

    public bool techable = true;

    public HitTypeDetail hitTypeDetail;

    public AnimationForce knockbackForce;
    public int reHitRate;

    public AnimationForce appliedForce;

    public PullIn pullEnemyIn;
    public PullIn pullSelfIn;

    public MoveInfo[] grabMoves = new MoveInfo[0];

    public bool hitProjectiles = true;
    public float overrideStunTimeMultiplier = 1;
    public float overrideFreezeFramesMultiplier = 1;

    public float electricEffectLength = 1;
    public float poisonLength = 5;
    public float poisonDPS = 1;

    public bool superRandomKnockback;

    public HurtBox[] hurtBoxes = new HurtBox[0];

    [NonSerialized]
    public bool forceOptionsToggle;
    [NonSerialized]
    public bool pullInToggle;
    [NonSerialized]
    public bool hurtBoxesToggle;
    [NonSerialized]
    public bool editorFullDetailsToggle;
    [NonSerialized]
    public bool editorAdvancedDetailsToggle;

    /// <summary>
    /// Unity does not serialize properties, so OwnerMove must be assigned at runtime.
    /// </summary>
    public MoveInfo OwnerMove { get; set; }

    public object Clone()
    {
        return CloneObject.Clone(this);
    }

    /// <summary>
    /// Returns 0 at once when the knockback magnitude is 0, even if charge is set. With charge,
    /// magnitude and damage are interpolated toward maxMagnitude and maxDamage. Example with no
    /// charge: damage 50, baseDamage 10, weight 1, growth 1, magnitude 10. Then (5·50 + 7·10)·12 =
    /// 3840, and 3840 / 125 = 30.72. Next, 30.72 × 2.8 + 18 = 104.016, and adding 5·10 gives
    /// 154.016. Finally 154.016 × 0.23 ≈ 35.42.
    /// </summary>
    public float CalculateKnockback(int characterDamage, float characterWeight, float chargePercent = 1.0f)
    {
        float baseForceMagnitude = knockbackForce.magnitude;
        float baseDamage = this.baseDamage;
        if (baseForceMagnitude == 0) return 0f;
        if (knockbackForce.useCharge)
        {
            baseForceMagnitude = baseForceMagnitude + (knockbackForce.maxMagnitude - baseForceMagnitude) * chargePercent;
            baseDamage = baseDamage + (maxDamage - baseDamage) * chargePercent;
        }

        float knockback = (((((5 * characterDamage + 7 * baseDamage) * (baseDamage + 2)) / (25 * characterWeight + 100)) * 2.8f) + 18) * knockbackGrowth + 5 * baseForceMagnitude;
        return knockback * 0.23f;
    }

    public int FreezeFrames(Vector2 force, float chargePercent = 0.0f)
    {
        // Ratio of the force to freezeForceLimit, capped at 1, so any force stronger than the
        // limit gets the maximum frames.
        float forceRatio = Math.Abs(force.magnitude) / GameplayController.GAMEPLAY_CONFIG.hitOptions.freezeForceLimit;
        if (forceRatio > 1) forceRatio = 1;

        HitOptions hitOptions = GameplayController.GAMEPLAY_CONFIG.hitOptions;
        // Linear interpolation from minFreezeFrames toward maxFreezeFrames. The multipliers below
        // are applied to this result.
        float freezeFrames = hitOptions.minFreezeFrames + (hitOptions.maxFreezeFrames - hitOptions.minFreezeFrames) * forceRatio;
        if(overrideFreezeFrames)
            freezeFrames *= this.overrideFreezeFramesMultiplier;

        if (hitTypeDetail == HitTypeDetail.Electric)
            freezeFrames *= hitOptions.electricHitFreezeMultiplier;

        // Charged knockback adds up to 8 extra frames. Example: chargePercent 0.5 adds 4.
        if (knockbackForce.useCharge && chargePercent > 0)
            freezeFrames += Mathf.RoundToInt(chargePercent * 8);

        return Mathf.RoundToInt(freezeFrames);
    }
        
    public static int StunTime(float knockBackForce, float stunMultiplierPerHit)
    {
        // Floors the result. Example: force 23 with multiplier 1 gives 23 × 0.406 / 0.23 = 40.6,
        // so 40.
        return Mathf.FloorToInt(knockBackForce * stunMultiplierPerHit * 0.406f / 0.23f);
    }

    /// <summary>
    /// Both ends are inclusive. Example: begin 5, end 8 covers frames 5, 6, 7 and 8.
    /// </summary>
    public bool IsActiveForFrame(int frame)
    {
        return !(frame < activeFramesBegin) && !(frame > activeFramesEnds);
    }

    /// <summary>
    /// Shrinks the hit window by the hurt box's offsets. Example: window 5–12 with a start delay of
    /// 2 and an early end of 3 gives frames 7–9.
    /// </summary>
    public bool IsHurtBoxActiveForFrame(int frame, HurtBox hurtBox)
    {
        return !(frame < activeFramesBegin + hurtBox.offSetStartDelay) && !(frame > activeFramesEnds - hurtBox.offSetEarlyEnd);
    }

}
