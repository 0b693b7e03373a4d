/*
 * Defines how the opponent is overridden during a move from a casting frame on: position, stun,
 * hit animations, force reset and the move to play. OverrideMove lets a different move apply for a
 * given characterId string.
 */
using UnityEngine;
using System;

[Serializable]
public class OpponentOverride : ICloneable
{
    /// <summary>
    /// Editor-only preview flag that is not serialized.
    /// </summary>
    [NonSerialized]
    public bool animationPreview;

    public Vector3 position;
    public int castingFrame;

    public bool stun;
    public float stunTime;

    public bool overrideHitAnimations;
    public bool resetAppliedForces;
    public bool dontKillMoveOnGrabEnd;
    public MoveInfo move;

    public OverrideMove[] characterSpecificMoves = new OverrideMove[0];

    [NonSerialized]
    public bool movesToggle;

    public object Clone()
    {
        return CloneObject.Clone(this);
    }
}

[Serializable]
public class OverrideMove
{
    public MoveInfo move;
    public string characterId;
}
