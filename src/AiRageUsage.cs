/*
 * Rage usage from None to Full in quarter steps; Any is zero.
 */
using System;



public enum AiRageUsage
{
    Any = 0,
    None,
    Quarter,
    Half,
    ThreeQuarters,
    Full
}
