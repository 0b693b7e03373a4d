/*
 * Unit for hit stun: frame advantage, a frame count or seconds.
 */
using UnityEngine;

public enum HitStunType
{
    FrameAdvantage,
    Frames,
    Seconds
}
