/*
 * Hit categories by height and by knockdown or knockback effect; Mid is 0.
 */
using UnityEngine;

public enum HitType
{
    Mid,
    Low,
    Overhead,
    Launcher,
    HighKnockdown,
    MidKnockdown,
    KnockBack,
    Sweep
}
