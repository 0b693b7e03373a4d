/*
 * Points the dust, shards and sparks particle emitters at a given mesh renderer's surface, and
 * clears their skinned mesh shape reference on reset. Each emitter is optional and is skipped when
 * unassigned.
 */
using UnityEngine;

public class FxActivatorIceBlockBreak : FxActivator
{
	internal void SetupRenderer(MeshRenderer renderer)
	{
		if (this.dustFX != null)
		{
			ParticleSystem.ShapeModule shape = this.dustFX.shape;
			shape.meshRenderer = renderer;
			// An offset of 0.1 along the surface normals moves spawn points slightly off the mesh
			// surface.
			shape.normalOffset = 0.1f;
		}
		if (this.shardsFX != null)
		{
			ParticleSystem.ShapeModule shape2 = this.shardsFX.shape;
			shape2.meshRenderer = renderer;
			shape2.normalOffset = 0.1f;
		}
		if (this.sparksFX != null)
		{
			ParticleSystem.ShapeModule shape3 = this.sparksFX.shape;
			shape3.meshRenderer = renderer;
			shape3.normalOffset = 0.1f;
		}
	}

	public override void ResetFX()
	{
		base.ResetFX();
		if (this.dustFX)
		{
			ParticleSystem.ShapeModule shape = this.dustFX.shape;
			shape.skinnedMeshRenderer = null;
		}
		if (this.shardsFX)
		{
			ParticleSystem.ShapeModule shape2 = this.shardsFX.shape;
			shape2.skinnedMeshRenderer = null;
		}
		if (this.sparksFX != null)
		{
			ParticleSystem.ShapeModule shape3 = this.sparksFX.shape;
			shape3.skinnedMeshRenderer = null;
		}
	}

	public ParticleSystem dustFX;

	public ParticleSystem shardsFX;

	public ParticleSystem sparksFX;
}
