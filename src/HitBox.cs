using System;
using UnityEngine;

/// <summary>
/// A body area that can be struck, attached to a transform (a bone, or a projectile) at a local
/// offset.
/// </summary>
[Serializable]
public class HitBox
{
	public BodyPart bodyPart;
	public HitBoxShape shape;
	public CollisionType collisionType;
	public Transform position;
	public Vector3 localPosition;
	public float radius = 0.5f;

	public HitBoxDrawerHelper Drawer { get; set; }

	public Vector3 GetPosition()
	{
		return position.TransformPoint(localPosition);
	}
}
