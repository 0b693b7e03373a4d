/*
 * Extra kind of a hit: normal, electric or poison.
 */
using UnityEngine;

public enum HitTypeDetail
{
    Normal,
    Electric,
    Poison,
}
