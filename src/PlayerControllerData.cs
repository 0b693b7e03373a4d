using System;
using UnityEngine;

/// <summary>
/// Unity serializes these fields, so the initializers here are defaults for new instances only;
/// saved asset values replace them.
/// </summary>
[System.Serializable]
public class PhysicsData
{
    public bool smoothMovement = true;
    public float walkSpeed = 3.1f;
    public float speedOnGround = 4.8f;
    public float speedAccelerationOnGround = 20.0f;
    public float sprintSpeed = 8.0f;
    public float frictionOnGround = 8.0f;
    public float momentumMultiplier = 0.6f;
    public float momentumMultiplierAir = 1.5f;
    public float speedInAir = 5.0f;
    public float speedAccelerationInAir = 10.0f;
    public float frictionInAir = 2.0f;
    /// <summary>
    /// This value is negative, so it reads as a downward vertical speed and its sign matters.
    /// </summary>
    public float maxFreeFallSpeed = -7.0f;
    public float jumpForce = 17;
    public float doublejumpForce = 17;
    public float smallJumpForce = 10;
    public int multiJumps = 1;

    public float weight = 3f;
    public float knockbackWeightMultiplier = 1f;

    public int jumpDelay = 4;
    public Vector2 ledgeGrabTreshold = Vector2.one;
}

/// <summary>
/// This class groups the special moves as named slots and the regular attacks as arrays.
/// </summary>
[System.Serializable]
public class MoveSetData : ICloneable
{
    public MoveInfo cinematicIntro;
    public MoveInfo cinematicOutro;
    public MoveInfo enterRageAir;
    public MoveInfo enterRageGround;

    public MoveInfo comboBreakerAir;
    public MoveInfo comboBreakerGround;

    public MoveInfo evadeAir;
    public MoveInfo evadeGround;

    public MoveInfo dashAirF;
    public MoveInfo dashAirB;
    public MoveInfo dashAirD;
    public MoveInfo dashAirU;

    public MoveInfo dashGroundF;
    public MoveInfo dashGroundB;

    public MoveInfo dashWaveF;
    public MoveInfo dashWaveB;

    public MoveInfo dashWaveLand;

    public MoveInfo ledgeGrab;
    public MoveInfo ledgeGrabAttack;
    public MoveInfo ledgeGrabFall;
    public MoveInfo ledgeGrabJump;
    public MoveInfo ledgeGrabTaken;
    public MoveInfo ledgeGrabDash;

    public MoveInfo techGround;
    public MoveInfo techGroundDashF;
    public MoveInfo techGroundDashB;

    public MoveInfo spawnMeteor;
    public MoveInfo fallOnBackAirMove;

    public BasicMoves basicMoves = new BasicMoves();

    /// <summary>
    /// These arrays start empty rather than null, so a fresh instance can be iterated without a
    /// null check.
    /// </summary>
    public MoveInfo[] attackMoves = new MoveInfo[0];
    public MoveInfo[] victimMoves = new MoveInfo[0];

    /// <summary>
    /// This defers to CloneObject.Clone; callers cast the returned object back to MoveSetData.
    /// </summary>
    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}
