/*
 * Sound category for a hit; None is -1, so Punch starts at 0.
 */
using UnityEngine;

public enum HitSoundType
{
    None = -1,
    Punch = 0,
    Kick = 1,
    Magic = 2,
    Ice = 3,
    Fire = 4,
    Electricity = 5,
    Claws = 6,
    Slash = 7,
    SlashStab = 8,
    Laser = 9,
    Poison = 10,
}
