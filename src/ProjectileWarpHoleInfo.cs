/*
 * Describes a circular area around a position with X and Y force limits and an owning character.
 */
using UnityEngine;

public class ProjectileWarpHoleInfo
{
	public Vector3 position;
	public float radius;
	public float maxForceX;
	public float minForceX;
	public float maxForceY;
	public float minForceY;
	public BrawlerCharacter ownerCharacter;

	/// <summary>
	/// The owner and any ledge-grabbing character are unaffected.
	/// </summary>
	public bool HasEffectOver(BrawlerCharacter bc) {
		if(ownerCharacter == bc || bc.IsLedgeGrabed) {
			return false;
		}
		return true;
	}

	public bool IsInside(Vector3 targetPos) {
		// The Vector3 values become Vector2 here, so z is ignored and the check is a 2D circle.
		if(Vector2.Distance(position, targetPos) < radius) {
			return true;
		}
		return false;
	}
}
