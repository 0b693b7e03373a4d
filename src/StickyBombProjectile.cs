/*
 * Sticky bomb that lands and waits: on the first frame it collides below, it plays the ground
 * impact, an electricity loop and a waiting effect. A character hit, or running out of lifetime
 * when explodeOnLifetimeEnd is set, plays the on-ground explosion. Hits in the air use the normal
 * hit-confirm effects. Spawn resets the ground state and hides the ground effects, so a pooled
 * instance starts clean.
 */
using UnityEngine;

public class StickyBombProjectile : ProjectileController
{
	public float deactivateDelay = .5f;
	public FxActivator hitConfirmOnGround;
	public FxActivator fxOnGroundWait;
	public bool explodeOnLifetimeEnd;

	[Header("Sounds")]

	public SoundEffect soundLoopElectricity;
	protected SoundFxActivator _loopSoundInstance;

	const float INVINCIBLE_REHIT = 0.2f;
	/// <summary>
	/// Latch so the landing effects play once per spawn, even while collision below stays true.
	/// </summary>
	bool onGround;

	#region ProjectileController Methods


	public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
	{
		base.Spawn(projectile, owner, currentMove, position);

		// Cleared so DeactivateProjectile does not stop a loop instance left from a previous
		// spawn.
		_loopSoundInstance = null;
		
		fxOnGroundWait.gameObject.SetActive (false);
		hitConfirmOnGround.gameObject.SetActive (false);
		onGround = false;
	}



	/// <summary>
	/// Lands only on the first frame _isCollidingBelow is true; later frames on the ground do
	/// nothing.
	/// </summary>
	protected override void HandleGroundCollision()
	{
		if (_isCollidingBelow)
		{
			if (!onGround)
			{
				onGround = true;
				SpawnHitFx(true, null);
			}
		}
	}

    protected override void SpawnHitFx(bool environmentHit,
		MoveCollisionInfo collisionInfo,
		float soundPitch = -1,
		bool destroyedByCharacterHit = false)
	{
		// After deactivation, any ground effects still emitting are stopped before the new effect
		// is chosen.
		if(projectileDeactivated){
			if(onGround){
				hitEnvironmentFX.StopEmission(forceParticlesToEnd:false);
				if (fxOnGroundWait){ 
					fxOnGroundWait.StopEmission(forceParticlesToEnd:false);
				}
			}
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

			Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitEnvironmentSound);

			// The loop sound and the waiting effect only start when hitEnvironmentFX is assigned.
			_loopSoundInstance = Singleton<AudioManager>.Instance.PlayCharacterSound(transform, soundLoopElectricity);

			if (fxOnGroundWait) {
				fxOnGroundWait.Activate ();
                SetUpParticle(fxOnGroundWait);
			}
		}
	}

	private void CharacterHitFX()
	{
		DeactivateProjectile();
		// On the ground, the waiting effects give way to hitConfirmOnGround with one sound. In the
		// air, the trail stops and each hit-confirm effect plays with its own sound.
		if (_isCollidingBelow) {
			if (fxOnGroundWait) {
				fxOnGroundWait.StopEmission (forceParticlesToEnd: false);
			}
			hitEnvironmentFX.StopEmission (forceParticlesToEnd: false);
			hitConfirmOnGround.Activate ();
            SetUpParticle(hitConfirmOnGround);

			Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
		} else {
			mainProjectileFX.StopEmission (forceParticlesToEnd: false);
			if ((bool)mainProjectileExtraFX)
			{
				mainProjectileExtraFX.StopEmission (forceParticlesToEnd: false);
			}
			for (int i = 0, length = hitConfirmFX.Length; i < length; i++)
			{
				hitConfirmFX [i].Activate ();
                SetUpParticle(hitConfirmFX[i]);

				Singleton<AudioManager>.Instance.PlayCharacterSound (transform, hitSound);
			}

		}
    }

    public override void DeactivateProjectile(bool forceNow = false,bool captured = false)
	{
		// Lifetime expiry counts as an explosion only when explodeOnLifetimeEnd is set and the
		// timer is at zero or below.
		if (explodeOnLifetimeEnd && _lifeTimer <= 0) {
			if (fxOnGroundWait) {
				fxOnGroundWait.StopEmission (forceParticlesToEnd: false);
			}
				
			hitConfirmOnGround.Activate ();
            SetUpParticle(hitConfirmOnGround);

			Singleton<AudioManager>.Instance.PlayCharacterSound (transform, hitSound);

		}
		if (soundLoopElectricity.autoKill && _loopSoundInstance && _loopSoundInstance.gameObject.activeSelf)
		{
			_loopSoundInstance.Deactivate();
		}
		// A captured bomb stops its ground effects without exploding.
		if (captured) {
			if (fxOnGroundWait) {
				fxOnGroundWait.StopEmission (forceParticlesToEnd: false);
			}
			hitEnvironmentFX.StopEmission (forceParticlesToEnd: false);
		}
		
		base.DeactivateProjectile(forceNow, captured);
	}
	#endregion
}
