/*
 * Airborne sticky bomb that starts an electricity loop sound on spawn and ignores ground contact.
 * On a hit it picks between character-destroyed, environment and character-hit effects.
 * Deactivation stops the loop sound when that sound is set to auto kill.
 */
using UnityEngine;

public class StickyBombAirProjectile : ProjectileController
{
	public bool explodeOnLifetimeEnd;

	[Header("Sounds")]

	public SoundEffect soundLoopElectricity;
	protected SoundFxActivator _loopSoundInstance;

	const float INVINCIBLE_REHIT = 0.2f;

	#region ProjectileController Methods


	public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
	{
		base.Spawn(projectile, owner, currentMove, position);

		Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitEnvironmentSound);
		_loopSoundInstance = Singleton<AudioManager>.Instance.PlayCharacterSound(transform, soundLoopElectricity);
	}



	/// <summary>
	/// Empty override: touching the ground triggers nothing for this projectile.
	/// </summary>
	protected override void HandleGroundCollision()
	{
	}

	/// <summary>
	/// Once the projectile is deactivated, the environment effect is stopped first. The
	/// character-destroyed effect then takes priority when it is assigned; otherwise environment
	/// hits and character hits use their own effects.
	/// </summary>
	protected override void SpawnHitFx(bool environmentHit,
		MoveCollisionInfo collisionInfo,
		float soundPitch = -1,
		bool destroyedByCharacterHit = false)
	{
		if(projectileDeactivated){
			hitEnvironmentFX.StopEmission(forceParticlesToEnd:false);
		}


		if (destroyedByCharacterHit && destroyedByCharacterFX != null) {
			SpawnHitByCharacterFX (collisionInfo);
		} else if (environmentHit) {
			EnvironmentHitFX();
		} else {
			CharacterHitFX();
		}
	}

	private void EnvironmentHitFX()
	{
		mainProjectileFX.StopEmission(forceParticlesToEnd: false);

		if ((bool)mainProjectileExtraFX)
		{
			mainProjectileExtraFX.StopEmission(forceParticlesToEnd: false);
		}

		if ((bool)hitEnvironmentFX)
		{
			hitEnvironmentFX.Activate();
            SetUpParticle(hitEnvironmentFX);

			Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
		}
	}

	/// <summary>
	/// Deactivates before stopping the trail, and plays hitSound once per hit-confirm effect, so
	/// three effects give three sound calls.
	/// </summary>
	private void CharacterHitFX()
	{
		DeactivateProjectile();
        
		mainProjectileFX.StopEmission(forceParticlesToEnd: false);
		if ((bool)mainProjectileExtraFX)
		{
			mainProjectileExtraFX.StopEmission(forceParticlesToEnd: false);
		}
		for (int i = 0, length = hitConfirmFX.Length; i < length; i++)
		{
			hitConfirmFX[i].Activate();
            SetUpParticle(hitConfirmFX[i]);

			Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
		}
	}

	public override void DeactivateProjectile(bool forceNow = false, bool captured = false)
	{
		// The loop stops only when autoKill is set and the instance is still active; an instance
		// that has already gone inactive is left alone.
		if (soundLoopElectricity.autoKill && _loopSoundInstance && _loopSoundInstance.gameObject.activeSelf)
		{
			_loopSoundInstance.Deactivate();
		}

		base.DeactivateProjectile(forceNow, captured);
	}
	#endregion
}
