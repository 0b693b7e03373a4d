/*
 * Serializable record of a particle effect that a move spawns, with its casting frame and how it
 * ends.
 */
using System;
using UnityEngine;

[Serializable]
public class MoveParticleEffect : ICloneable
{
	public ParticleInfo particleEffect;
	public int castingFrame;
	public bool destroyByMove;
	public bool autoKill = false;
	public bool autoKillSmoothly = false;
	public MoveInfo recieverMove;

	public object Clone()
	{
		return CloneObject.Clone(this);
	}
}
