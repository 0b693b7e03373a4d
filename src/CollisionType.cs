/*
 * Classes a collider as a body collider, a hit collider or none.
 */
using UnityEngine;

public enum CollisionType
{
    bodyCollider,
    hitCollider,
    noCollider
}
