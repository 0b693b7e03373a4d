/*
 * Three tiers of hit strength, Weak (0) through Heavy (2).
 */
using UnityEngine;

public enum HitStrengh
{
    Weak,
    Medium,
    Heavy
}
