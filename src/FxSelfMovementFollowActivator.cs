/*
 * Turns the effect to face the direction it moved since the previous frame.
 */
using UnityEngine;

public class FxSelfMovementFollowActivator : FxActivator
{
	public override void Initialize()
	{
		base.Initialize();
		this.lastLocation = this.xForm.position;
	}

	protected override void LateUpdate()
	{
		// Skips until the base marks the effect initialised, so lastLocation has been set.
		if (!this._initialized)
		{
			return;
		}
		base.LateUpdate();
		Vector3 a = this.xForm.position - this.lastLocation;
		// Moves under about 0.03 units (squared length 0.001) keep the last rotation, which also
		// avoids looking along a zero vector.
		if (a.sqrMagnitude > 0.001f)
		{
			this.xForm.rotation = Quaternion.LookRotation(a.normalized);
		}
		this.lastLocation = this.xForm.position;
	}

	private Vector3 lastLocation;
}
