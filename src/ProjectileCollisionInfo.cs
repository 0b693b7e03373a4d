/*
 * Adds a splash-hit flag and a distance percentage to MoveCollisionInfo.
 */
using UnityEngine;

public class ProjectileCollisionInfo : MoveCollisionInfo
{
	public bool splashHit;
	public float distancePercent;
}
