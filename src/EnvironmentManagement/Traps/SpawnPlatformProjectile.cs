/*
 * Projectile that steps its own animation clip by hand in time with gameplay input frames, and
 * resets its owner's recovery when it is deactivated.
 */
using UnityEngine;

namespace EnvironmentManagement.Traps
{
	public class SpawnPlatformProjectile : ProjectileController
	{

		#region Fields

		public Animation anim = null;
		AnimationState aState;
		Collider[] colliders;
		bool initialAnimEnded = false;
		bool alive = true;
		#endregion


		#region Projectile Controller Methods



		public override void Spawn (Projectile projectile, BrawlerCharacter bc, CurrentMoveInfo currentMove, Vector3 position)
		{
			// The state is fetched before base.Spawn, then rewound to zero and sampled so the
			// model starts in the clip's first pose.
			aState = anim [anim.clip.name];
			base.Spawn (projectile, bc, currentMove, position);
			aState.time = 0f;
			anim.Sample ();
			alive = true;
			initialAnimEnded = false;
			colliders = GetComponentsInChildren<Collider>();
		}



		/// <summary>
		/// The alive flag makes base deactivation and ResetRecovery run once per spawn.
		/// </summary>
		public override void DeactivateProjectile (bool forceNow = false, bool captured = false)
		{
			if (alive) {
				base.DeactivateProjectile (forceNow, captured);
				alive = false;
				Owner.ResetRecovery ();
			}
		}

		#endregion

		#region GameplayControllerCallbacks

		public override void DoUpdate(bool isInputFrame)
		{
			base.DoUpdate (isInputFrame);
			// Advances by the input delta only on input frames; once normalizedTime passes 1 the
			// flag latches and sampling stops.
			if (aState.normalizedTime <= 1 && !initialAnimEnded) {
				if (isInputFrame) {
					aState.time += GameplayController.InputDeltaTime;
					anim.Sample ();
				}
			} else {
				initialAnimEnded = true;
			}
		}

		#endregion
	}
}
