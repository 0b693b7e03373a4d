/*
 * Serializable settings for one particle effect: the pooled prefab to spawn, whether it affects
 * gameplay, and how it is placed and attached; Clone delegates to CloneObject.
 */
using System;


[Serializable]
public class ParticleInfo : ICloneable
{
	[NonSerialized]
	public bool debug_pauseOnSpawn;
	[NonSerialized]
	public bool editorToggle;
	
	public FxActivator prefab;
	
	public bool affectsGameplay;
	public float durationOverwrite;

	public bool stick;
	public bool stickyRotation;
	public bool stickyMirroring;
	public bool stickToGround;
	public UnityEngine.Vector3 offSet;
	public float angleOffset;
	public BodyPart bodyPart = BodyPart.none;
	
	public object Clone()
	{
		return CloneObject.Clone(this);
	}
}
