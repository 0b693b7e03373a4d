using System;
using UnityEngine;

/// <summary>
/// The striking area of a hit: a shape around a body part, active for the hit's frames shortened
/// by its own start delay and early end.
/// </summary>
[Serializable]
public class HurtBox
{
	public BodyPart bodyPart;
	public HitBoxShape shape;
	public Vector2 offSet;
	public float radius = 0.5f;
	public int offSetStartDelay;
	public int offSetEarlyEnd;

	public HurtBox()
	{
	}

	public HurtBox(HurtBox other)
	{
		bodyPart = other.bodyPart;
		shape = other.shape;
		offSet = other.offSet;
		radius = other.radius;
		offSetStartDelay = other.offSetStartDelay;
		offSetEarlyEnd = other.offSetEarlyEnd;
	}
}
