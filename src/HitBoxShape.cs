/*
 * Hit box shapes with explicit values; 1 is left unassigned.
 */
using UnityEngine;

public enum HitBoxShape
{
    circle = 0,
    capsule = 2,
    rectangle = 3
}
