/*
 * Rotates the effect each frame to line up with the movement of a projectile or a character. It
 * can stop following position or rotation once emission stops, and can stop rotating after a
 * fraction of hideTime.
 */
using UnityEngine;

public class FxMovementFollowActivator : FxActivator
{
	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (this.emissionStopped && this.stopRotateOnHide)
		{
			return;
		}
		if (!this._character)
		{
			return;
		}
		this.timeElapsedSinceEmission += Time.deltaTime;
		// With the default of 1 the rotation never stops on time; with 0.5 and a hideTime of 2 it
		// stops after 1 s.
		if (this.timePercentToKeepUpdatingRotation != 1f)
		{
			if (this.timeElapsedSinceEmission >= this.timePercentToKeepUpdatingRotation * this.hideTime)
			{
				return;
			}
		}
		Vector3 vector;
		if (this.projectileController != null)
		{
			vector = this.projectileController.MovementForce;
		}
		else
		{
			// A character with freeze data uses the knockback of its last hit instead of its
			// velocity.
			vector = ((GameplayController.Instance && GameplayController.Instance.CharacterHasFreezeData(this._character)) ? this._character.Controller.LastHitData.knockback : this._character.Movement.Velocity);
		}
		// Angle gives 0 to 180 from the right; downward vectors are mirrored to 180 to 360, so (0,
		// -1) gives 270.
		float z = Vector3.Angle(new Vector3(vector.x, vector.y, 0f), Vector3.right);
		if (vector.y < 0f)
		{
			z = 360f - z;
		}
		float z2 = base.transform.rotation.eulerAngles.z;
		// The turn is 180 plus the heading minus the current z angle; an unrotated effect moving
		// right turns by 180 degrees.
		float angle = 180f + z - z2;
		base.transform.Rotate(base.transform.forward, angle);
	}

	public override void StopEmission(bool returnToPool = true, bool isProjectileFx = false)
	{
		base.StopEmission(returnToPool, isProjectileFx);
		if (this.stopFollowOnHide)
		{
			this._stickyPosition = false;
		}
		if (this.stopRotateOnHide)
		{
			this._stickyRotation = false;
		}
	}

	public override void ResetFX()
	{
		this._target = null;
		this.timeElapsedSinceEmission = 0f;
		base.ResetFX();
	}

	public ProjectileController projectileController;

	public bool stopFollowOnHide;

	public bool stopRotateOnHide;

	private float timeElapsedSinceEmission;

	public float timePercentToKeepUpdatingRotation = 1f;
}
