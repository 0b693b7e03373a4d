/*
 * An electric spear projectile whose effects depend on where it ends up. The first ground contact
 * after spawning plays the environment hit effect and starts a looping electricity sound. A
 * character hit then shows the grounded hit-confirm effect if the spear is lying on the ground, or
 * the airborne hit-confirm effects if it is not. Deactivation stops the ground effect and the loop
 * sound and, when configured, plays a grounded explosion on lifetime expiry; Spawn resets the
 * per-flight state these steps use.
 */
using UnityEngine;

public class ElectricSpearProjectile : ProjectileController
{
    public FxActivator hitConfirmOnGround;
    public bool explodeOnLifetimeEnd;
    
    [Header("Sounds")]
    public SoundEffect soundLoopElectricity;
    protected SoundFxActivator _loopSoundInstance;

    public float deactivateDelay = 0.5f;
    bool onGround;

    private const float INVINCIBLE_REHIT = 0.2f;

    public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
    {
        base.Spawn(projectile, owner, currentMove, position);

        _loopSoundInstance = null;
        hitConfirmOnGround.gameObject.SetActive(false);

        onGround = false;
    }
    
    protected override void HandleGroundCollision()
    {
        // onGround latches on the first contact, so the environment effect and the loop sound
        // start only once per spawn.
        if (_isCollidingBelow && !onGround)
        {
            onGround = true;
            SpawnHitFx(true, null);
        }
    }

    protected override void SpawnHitFx(bool environmentHit, MoveCollisionInfo collisionInfo, float soundPitch = -1f, bool destroyedByCharacterHit = false)
    {
        // Once the spear is deactivated, a grounded spear's environment effect is stopped before
        // any new effect is chosen.
        if (projectileDeactivated)
        {
            if (onGround)
            {
                hitEnvironmentFX.StopEmission();
            }
        }

        // Choice order: the character-destroyed effect if it applies and exists, else the
        // environment effect, else the character hit effect.
        if (destroyedByCharacterHit && destroyedByCharacterFX != null)
        {
            SpawnHitByCharacterFX(collisionInfo);
        }
        else if (environmentHit)
        {
            EnvironmentHitFX();
        }
        else
        {
            CharacterHitFX();
        }
    }
    
    void EnvironmentHitFX()
    {
        mainProjectileFX.StopEmission();

        if (mainProjectileExtraFX)
        {
            mainProjectileExtraFX.StopEmission();
        }

        if (hitEnvironmentFX)
        {
            hitEnvironmentFX.Activate();

            SetUpParticle(hitEnvironmentFX);
            Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitEnvironmentSound);
            // The returned loop instance is kept so that DeactivateProjectile can stop it later.
            _loopSoundInstance = Singleton<AudioManager>.Instance.PlayCharacterSound(transform, soundLoopElectricity);
        }
    }

    protected virtual void CharacterHitFX()
    {
        // Deactivation runs first, so its cleanup of the loop sound happens before the hit effects
        // start.
        DeactivateProjectile();

        // An active environment effect means the spear landed before the hit, so the ground
        // version of the hit confirm replaces it.
        if (hitEnvironmentFX.gameObject.activeSelf)
        {
            hitEnvironmentFX.StopEmission();
            
            hitConfirmOnGround.Activate();
            SetUpParticle(hitConfirmOnGround);
            Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
        }
        else
        {
            mainProjectileFX.StopEmission();

            if (mainProjectileExtraFX)
            {
                mainProjectileExtraFX.StopEmission();
            }

            // Airborne hit: every configured hit-confirm effect is activated, each with its own
            // hit sound.
            for (int i = 0, c = hitConfirmFX.Length; i < c; i++)
            {
                FxActivator hitConfirmFx = hitConfirmFX[i];
                hitConfirmFx.Activate();
                SetUpParticle(hitConfirmFx);
                Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
            }
        }
    }

    public override void DeactivateProjectile(bool forceNow = false, bool captured = false)
    {
        // A non-positive life timer means the spear expired rather than hit something; with
        // explodeOnLifetimeEnd set it still shows the grounded explosion.
        if (explodeOnLifetimeEnd && _lifeTimer <= 0.0f)
        {
            hitConfirmOnGround.Activate();
            SetUpParticle(hitConfirmOnGround);
            Singleton<AudioManager>.Instance.PlayCharacterSound(transform, hitSound);
        }
        
        if (hitEnvironmentFX.gameObject.activeSelf)
        {
            hitEnvironmentFX.StopEmission();
        }

        // The loop sound is stopped here only for sound effects flagged autoKill, and only while
        // the kept instance is still active.
        if (soundLoopElectricity.autoKill && _loopSoundInstance && _loopSoundInstance.gameObject.activeSelf)
        {
            _loopSoundInstance.Deactivate();
        }

        base.DeactivateProjectile(forceNow, captured);
    }
}
