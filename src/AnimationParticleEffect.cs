/*
 * Pairs a particle effect with the animation frame that casts it.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationParticleEffect : ICloneable
{
	public ParticleInfo particleEffect;

	public int castingFrame;

	public bool casted { get; set; }

	public object Clone()
	{
		return CloneObject.Clone(this);
	}
}
