using EnvironmentManagement.Traps;
using System.Collections;
using UnityEngine;

public class RatPoisonProjectile : ElectricSpearProjectile
{
	


	#region ProjectileController Methods
	//Hits, DeactivateProjectile, Pooling.
	protected override void CharacterHitFX()
	{
		// The whole hit reaction is skipped while the environment-hit effect is still playing, so
		// a character hit after a ground hit shows no confirm effect.
		if (!hitEnvironmentFX.gameObject.activeSelf) {
			DeactivateProjectile ();
			mainProjectileFX.StopEmission ();
			if (mainProjectileExtraFX) {
				mainProjectileExtraFX.StopEmission ();
			}
			for (int i = 0; i < hitConfirmFX.Length; i++) {
				hitConfirmFX [i].Activate ();
				SetUpParticle (hitConfirmFX [i]);
				// Called inside the loop, so the hit sound plays once per confirm effect.
				Singleton<AudioManager>.Instance.PlayCharacterSound (transform, hitSound);
			}
		}
	}
	

	/// <summary>
	/// Returns true if the projectile actually collides with an environmental collider or the character its targeting.
	/// </summary>
	/// <param name="impactWith">Impact with.</param>
	/// <param name="collisionInfo">Collision info.</param>
	/// <param name="destroyedByCharacterHit">If set to <c>true/ destroyed by character hit.</param>
	public override bool ProjectileImpact(object impactWith, MoveCollisionInfo collisionInfo, bool destroyedByCharacterHit = false)
	{
		// The impact is recorded before the effects and the deactivation check, so the hit count
		// compared against the projectile's total hits already includes this hit.
		SaveImpact (impactWith);

		if (!GameplayController.IsSkippingReplay)
		{
			SpawnHitFx(impactWith == null, collisionInfo, destroyedByCharacterHit:destroyedByCharacterHit);
		}
		// While the environment-hit effect is active the projectile never reports a destroying
		// impact from here.
		if (!hitEnvironmentFX.gameObject.activeSelf)
		if (impactWith == null || _impactCounter == _projectile.totalHits) {
			// A null impact means the environment was hit; falling into a FalloutTrigger forces
			// deactivation at once.
			DeactivateProjectile (impactWith is FalloutTrigger);
			return true;
		}
		return false;

	}


	protected override IEnumerator DeactivateProjectileDelayed( float gameTimeSeconds, bool returnToPool = true) {
		if (gameTimeSeconds > 0f) {
			// Waits one frame before stopping the lingering effect whenever a delay is given.
			yield return null;
		}
		if (hitEnvironmentFX.gameObject.activeSelf) {
			hitEnvironmentFX.StopEmission (forceParticlesToEnd: true);
		}
		yield return GameplayController.Instance.StartGameplayCoroutine(base.DeactivateProjectileDelayed(gameTimeSeconds, returnToPool));
	}
	#endregion
}
