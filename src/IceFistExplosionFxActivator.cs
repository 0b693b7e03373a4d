/*
 * Extends FxActivator for an ice fist explosion whose dust, shard and directed-shard particle
 * systems are tuned by one 0–1 percent. UpdateParticles can also be run from the inspector context
 * menu. It interpolates each min/max pair by percent and binds the dust and shard shapes to the
 * ice mesh so particles spawn from its surface. ResetFX unbinds them before the effect returns to
 * the pool.
 */
using UnityEngine;

public class IceFistExplosionFxActivator : FxActivator
{
	[Header("Ice Fist")]
	public SkinnedMeshRenderer iceMeshRenderer;
	[Range(0, 1)]
	public float percent;

	[Header("Dust FX")]
	public ParticleSystem dustFX;
	public float dustFxStartLifetimeMin, dustFxStartLifetimeMax;
	public float dustFxStartSpeedMin, dustFxStartSpeedMax;
	public float dustFxStartSizeMin, dustFxStartSizeMax;
	public Vector2 dustFxEmissionMin, dustFxEmissionMax;
	public float dustFxNormalOffsetMin, dustFxNormalOffsetMax;

	[Header("Shards Impact")]
	public ParticleSystem shardsFX;
	public float shardsFxStartSpeedMin, shardsFxStartSpeedMax;
	public float shardsFxStartSizeMin, shardsFxStartSizeMax;
	public float shardsFxGravityMin, shardsFxGravityMax;
	public Vector2 shardsFxEmissionMin, shardsFxEmissionMax;
	public float shardsFxNormalOffsetMin, shardsFxNormalOffsetMax;

	[Header("Shards Directed")]
	public ParticleSystem[] shardsDirFX;
	public float shardsDirStartSpeedMin, shardsDirStartSpeedMax;
	public float shardsDirStartSizeMin, shardsDirStartSizeMax;
	public Vector2 shardsDirEmissionMin, shardsDirEmissionMax;

	[ContextMenu("Update Particles")]
	public void UpdateParticles()
	{
		if (!iceMeshRenderer)
			return;

		ParticleSystem.ShapeModule shapeModule;
		if (dustFX)
		{
			dustFX.startLifetime = Mathf.Lerp(dustFxStartLifetimeMin, dustFxStartLifetimeMax, percent);
			dustFX.startSpeed = Mathf.Lerp(dustFxStartSpeedMin, dustFxStartSpeedMax, percent);
			dustFX.startSize = Mathf.Lerp(dustFxStartSizeMin, dustFxStartSizeMax, percent);
			Vector2 emissionMinMax = Vector2.Lerp(dustFxEmissionMin, dustFxEmissionMax, percent);
			// The x and y of each lerped emission vector become the burst min and max, rounded to
			// int and cast to short. A pair of (4.4, 9.6) gives bursts of 4 to 10.
			var min = (short)Mathf.RoundToInt(emissionMinMax.x);
			var max = (short)Mathf.RoundToInt(emissionMinMax.y);
			ParticleEffectsHelper.SetEmissionBurstsMinMax(dustFX, min, max);

			shapeModule = dustFX.shape;
			shapeModule.skinnedMeshRenderer = iceMeshRenderer;
			shapeModule.normalOffset = Mathf.Lerp(dustFxNormalOffsetMin, dustFxNormalOffsetMax, percent);
		}

		if (shardsFX)
		{
			shardsFX.startSpeed = Mathf.Lerp(shardsFxStartSpeedMin, shardsFxStartSpeedMax, percent);
			shardsFX.startSize = Mathf.Lerp(shardsFxStartSizeMin, shardsFxStartSizeMax, percent);
			shardsFX.gravityModifier = Mathf.Lerp(shardsFxGravityMin, shardsFxGravityMax, percent);
			Vector2 emissionMinMax = Vector2.Lerp(shardsFxEmissionMin, shardsFxEmissionMax, percent);
			var min = (short)Mathf.RoundToInt(emissionMinMax.x);
			var max = (short)Mathf.RoundToInt(emissionMinMax.y);
			ParticleEffectsHelper.SetEmissionBurstsMinMax(shardsFX, min, max);

			shapeModule = shardsFX.shape;
			shapeModule.skinnedMeshRenderer = iceMeshRenderer;
			shapeModule.normalOffset = Mathf.Lerp(shardsFxNormalOffsetMin, shardsFxNormalOffsetMax, percent);
		}

		// Directed shards get no shape binding. Inactive ones, as set by SetShardsDirectedActive,
		// are skipped.
		for (int i = 0, i_max = shardsDirFX.Length; i < i_max; i++)
		{
			ParticleSystem shardsDirectedFX = shardsDirFX[i];
			if (shardsDirectedFX && shardsDirectedFX.gameObject.activeInHierarchy)
			{
				shardsDirectedFX.startSpeed = Mathf.Lerp(shardsDirStartSpeedMin, shardsDirStartSpeedMax, percent);
				shardsDirectedFX.startSize = Mathf.Lerp(shardsDirStartSizeMin, shardsDirStartSizeMax, percent);
				Vector2 emissionMinMax = Vector2.Lerp(shardsDirEmissionMin, shardsDirEmissionMax, percent);
				var min = (short)Mathf.RoundToInt(emissionMinMax.x);
				var max = (short)Mathf.RoundToInt(emissionMinMax.y);
				ParticleEffectsHelper.SetEmissionBurstsMinMax(shardsDirectedFX, min, max);
			}
		}
	}

	/// <summary>
	/// Each entry is dereferenced without a null check, so every array slot must be assigned.
	/// </summary>
	public void SetShardsDirectedActive(bool value)
	{
		for (int i = 0, i_max = shardsDirFX.Length; i < i_max; i++)
		{
			shardsDirFX[i].gameObject.SetActive(value);
		}
	}
	
	/// <summary>
	/// After the base reset, the dust and shard shape sources are also cleared explicitly, so the
	/// ice mesh reference is dropped.
	/// </summary>
	public override void ResetFX()
	{
		base.ResetFX();
		ParticleSystem.ShapeModule shapeModule;
		if (dustFX)
		{
			shapeModule = dustFX.shape;
			shapeModule.skinnedMeshRenderer = null;
		}

		if (shardsFX)
		{
			shapeModule = shardsFX.shape;
			shapeModule.skinnedMeshRenderer = null;
		}
	}
}
