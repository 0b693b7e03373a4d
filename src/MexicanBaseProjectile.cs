/*
 * Shared base for projectiles thrown by the frog_mexican and cameo characters. Spawn records which
 * of the two spawned it, hides the owner's custom1 body part for frog_mexican, and caches the
 * AddPhysicsTorque on the first hit-confirm effect. SetThrowDirection aims that component before
 * hit effects spawn. DeactivateProjectileDelayed stops the effects, keeps an optional splash
 * hurtbox for a while and waits out the rest of the delay. It then shows the body part again,
 * frees the singleton slot, returns the projectile to the pool and ends with the overridable
 * ProjectileDeactivateEnd.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MexicanBaseProjectile : ProjectileController
{
    protected AddPhysicsTorque addPhysicsTorque;
    protected GameObject ownerRigHat;

    protected bool spawnedFromMex;
    protected bool spawnedByYooka;

    [Space]
    public float addTorqueDirectionMagnitude = 5;

    public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
    {
        spawnedFromMex = (owner.HeroInfo.characterID == CharacterID.frog_mexican);
        spawnedByYooka = (owner.HeroInfo.characterID == CharacterID.cameo);
        base.Spawn(projectile, owner, currentMove, position);

        if(spawnedFromMex)
        {
            ownerRigHat = owner.HitBoxesScript.GetBodyPartTransform(BodyPart.custom1).gameObject;
            ownerRigHat.gameObject.SetActive(false);
        }

        // hitConfirmFX must have at least one element. Every later throw direction is written to
        // this single component.
        addPhysicsTorque = hitConfirmFX[0].gameObject.GetComponent<AddPhysicsTorque>();
    }

    protected void SetThrowDirection(MoveCollisionInfo collisionInfo)
    {
        Vector3 throwDirection = Vector3.zero;
        if (collisionInfo != null)
        {
            // The direction points away from the collision point, then y and z are fixed to 1 and
            // -1. For example, projectile at (2,0,0) and hit at (0,0,0) gives (1,0,0), which
            // becomes (1,1,-1) and, times the default 5, (5,5,-5).
            throwDirection = (this.CurrentPosition - collisionInfo.position).normalized;
            throwDirection.z = -1;
            throwDirection.y = 1;
        }
        else
        {
            // With no collision, x follows the travel direction at half weight, so direction 1
            // gives (0.5,1,-1).
            throwDirection = new Vector3(_movementDirection * 0.5f, 1f, -1f);
        }

        addPhysicsTorque.throwDirection = throwDirection * addTorqueDirectionMagnitude;
    }

    protected override void SpawnHitCharacterFX(MoveCollisionInfo collisionInfo)
    {
        SetThrowDirection(collisionInfo);

        base.SpawnHitCharacterFX(collisionInfo);
    }

    protected override IEnumerator DeactivateProjectileDelayed(float gameTimeSeconds, bool returnToPool = true)
    {
        SetProjectileDeactivated();

        _desiredPosition = _currentPosition;
        
        if(_startSoundInstance && _startSoundInstance.gameObject.activeSelf)
            _startSoundInstance.Deactivate();

        if(mainProjectileFX.gameObject.activeSelf)
            mainProjectileFX.StopEmission();

        if (mainProjectileExtraFX && mainProjectileExtraFX.gameObject.activeSelf)
            mainProjectileExtraFX.StopEmission();

        TriggerProjectileDeactivated();

        DestroyHitBoxDrawers();

        if (gameTimeSeconds > 0 && _splashHurtBox != null)
        {
            _splashHurtBoxInstance = new HurtBoxInstance(_splashHurtBox);
            _splashHurtBoxInstance.Position = _hurtBoxes[0].Position;
            // The splash hurtbox lasts splashDuration but never longer than the whole delay. What
            // remains of the delay is waited afterwards.
            float waitForSplash = Mathf.Min(_projectile.splashDuration, gameTimeSeconds);
            gameTimeSeconds -= waitForSplash;
            yield return new WaitForGameTime(waitForSplash);
        }

        DestroyHurtBoxDrawers();
        _splashHurtBoxInstance = null;


        if (gameTimeSeconds > 0)
        {
            yield return new WaitForGameTime(gameTimeSeconds);
        }
        if(spawnedFromMex)
        {
            // Shows the body part again that Spawn hid.
            ownerRigHat.gameObject.SetActive(true);
        }
        if (spawnedFromMex || spawnedByYooka)
        {
            // For these two characters the singleton slot is freed only here, after the waits. It
            // is skipped when the projectile is collision-controlled or set to free its slot only
            // when its duration ends.
            if (_projectile.isSingleton && _projectile.lifeTimeType != ProjectileLifeTime.ControlledByCollision && !_projectile.singletonReturnToPoolOnlyOnDurationEnd)
            {
                _owner.RemoveProjectileSingleton(_projectile.singletonID, 0);
            }
        }
        if (returnToPool)
        {
            ShouldReturnToPool();
        }
        ProjectileDeactivateEnd();
    }

    protected virtual void ProjectileDeactivateEnd()
    {
        if (hitEnvironmentFX && hitEnvironmentFX.gameObject.activeSelf)
            hitEnvironmentFX.Deactivate();
    }
}
