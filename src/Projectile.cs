/*
 * Serializable settings for a projectile fired by a move: its prefab, timing frames, movement
 * forces, lifetime, warp-hole behavior, hit effects, damage and hurt boxes. Copies are made
 * through CloneObject.
 */
using UnityEngine;
using System;

[Serializable]
public class Projectile : ICloneable
{
    /// <summary>
    /// Editor display flag that is not serialized.
    /// </summary>
    [NonSerialized]
    public bool debugToggleShow;

    // Base information fields
    public int activateColliderFrame;
    /// <summary>
    /// The casting and deactivation frames default to 1 and -1, so both need explicit values.
    /// </summary>
    public int castingFrame = 1;
    public int deactivateColliderFrame = -1;
    public GameObject projectilePrefab;

    /// <summary>
    /// A base and a max movement force are kept side by side, as are the duration pair below.
    /// </summary>
    public AnimationForce baseMovementForce;
    public AnimationForce maxMovementForce;

    public BodyPart bodyPart;
    public Vector3 castingOffSet;

    public float baseDuration;
    public float maxDuration;
    public float weight;
    public float friction;

    public bool flyInControllerDirection;
    public bool destroyOnPlatformEdge;
    public bool sticky = true;

    /// <summary>
    /// singletonID identifies the singleton group; the flag below limits pool return to when the
    /// duration ends.
    /// </summary>
    public bool isSingleton;
    public int singletonID;
    public bool singletonReturnToPoolOnlyOnDurationEnd;

    public float impactDuration = 1;
    public bool impactOnLifeFinish = true;
    public int rehitRate;

    public MoveInfo fallStunMove;

    public bool ignoreGravity;
    public bool ignoreFriction;
    public float splashRadius;
    public float splashDuration;
    public bool projectileCollision;
    public bool hittable;

    public HurtBox[] hurtBoxes = new HurtBox[0];

    public ProjectileLifeTime lifeTimeType;
    public ProjectileMovementIncreaseType forceIncreaseType;

    public bool isWarpHoleOnPlatformCollision;
    public float warpHoleRadius = 1;
    public int warpHoleDurationFrames;
    public int warpHoleFadeOutFrames;

    /// <summary>
    /// Minimum and maximum force on each axis for the warp hole.
    /// </summary>
    public float warpHoleMinForceX;
    public float warpHoleMaxForceX;
    public float warpHoleMinForceY;
    public float warpHoleMaxForceY;

    public bool overrideHitEffects;
    public HitTypeOptions hitEffects;
    public HitTypeDetail hitTypeDetail;

    public int totalHits = 1;

    public float electrocuteLength = 1;

    public float poisonLength;
    public float poisonDPS;
    public float overrideStunTimeMultiplier = 1;

    public bool overrideFreezeFrames;
    public float overrideFreezeFramesMultiplier = 1;

    /// <summary>
    /// These damage and knockback fields parallel Hit's baseDamage, maxDamage and knockbackGrowth.
    /// </summary>
    public float damageOnHit;
    public float maxDamageOnHit;
    public float knockBackForceGrowth;
    public AnimationForce puchForce;

    public CameoCapturedProjectileType capturedProjectileType;

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
