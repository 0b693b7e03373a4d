/*
 * Ties a list of weapon trails to the effect's lifecycle: they are activated with it, stopped
 * smoothly or at once with it, and reinitialised on reset.
 */
using System.Collections.Generic;
using UnityEngine;
using Xft;

public class FxActivatorWithSmoothTrails : FxActivator
{
	public override void StopEmission(bool returnToPool = true, bool isProjectileFx = false)
	{
		base.StopEmission(returnToPool, isProjectileFx);
		for (int i = 0; i < this.trails.Count; i++)
		{
			if (this.deactivateAfterHideTime > 0f && base.gameObject.activeInHierarchy)
			{
				// The trail stops 0.033 s before the deactivation delay ends so it finishes fading
				// first; with no delay or an inactive object it is cut at once.
				this.trails[i].StopSmoothly(this.deactivateAfterHideTime - 0.033f);
			}
			else
			{
				this.trails[i].Deactivate();
			}
		}
	}

	public override void Activate()
	{
		base.Activate();
		for (int i = 0; i < this.trails.Count; i++)
		{
			this.trails[i].Activate();
		}
	}

	public override void ResetFX()
	{
		this._target = null;
		base.ResetFX();
		for (int i = 0; i < this.trails.Count; i++)
		{
			this.trails[i].Init();
		}
	}

	public List<XWeaponTrail> trails;
}
