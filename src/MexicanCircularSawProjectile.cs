/*
 * Ground-rolling saw projectiles built on the base above. MexicanSimpleCircularSawProjectile moves
 * under gravity and friction and follows moving platforms. When destroyOnPlatformEdge is set, it
 * ends on the frame it leaves the ground. It records why it ended (edge fall or timeout) so
 * SpawnHitEnviromentFX picks the matching effect. It ignores NevadaEnvDamageReceiver collisions
 * and ends on any impact with a null target, or once the hit count reaches totalHits.
 * MexicanCircularSawProjectile adds its own ground snapping, registers on a moving platform and
 * plays the environment effect on first ground contact.
 */
using UnityEngine;
using System.Collections;

public class MexicanSimpleCircularSawProjectile : MexicanBaseProjectile {

    public FxActivator edgeFallFx;
    public FxActivator fizzOutFx;

    /// <summary>
    /// Ground contact as of the previous UpdatePosition. Comparing it with _isCollidingBelow
    /// detects the frame the saw leaves a platform.
    /// </summary>
    private bool wasCollidingBelow;
    private bool fallOffPlatform;
    private bool outOfTime;

    public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
    {
        // The end-reason flags are cleared on every spawn, so a reused instance starts without an
        // old reason.
        wasCollidingBelow = false;
        fallOffPlatform = false;
        outOfTime = false;

        base.Spawn(projectile, owner, currentMove, position);
    }

    public override ProjectileCollisionInfo TestCollision(EnvironmentDamageReceiver envDamageReceiver)
    {
        if(envDamageReceiver is NevadaEnvDamageReceiver)
        {
            return null;
        }

        return base.TestCollision(envDamageReceiver);
    }

    protected override void UpdateProjectileLife()
    {
        _lifeTimer -= GameplayController.InputDeltaTime;
        if (_lifeTimer <= 0f)
        {
            // Set before ProjectileImpact, so fizzOutFx is chosen if SpawnHitEnviromentFX runs
            // during this end.
            outOfTime = true;
            if (_projectile.impactOnLifeFinish)
            {
                ProjectileImpact(null, null);
            }

            DeactivateProjectile();
        }
    }

    protected override IEnumerator DeactivateProjectileDelayed(float gameTimeSeconds, bool returnToPool = true) {
        SetProjectileDeactivated();

        if (gameTimeSeconds > 0)
        {
            // With a delay, this waits one frame before turning off the environment effect. It
            // then passes the full delay to the base coroutine, which runs as its own gameplay
            // coroutine.
            yield return null;
        }

        if (hitEnvironmentFX && hitEnvironmentFX.gameObject.activeSelf)
            hitEnvironmentFX.Deactivate();

        yield return GameplayController.Instance.StartGameplayCoroutine(base.DeactivateProjectileDelayed(gameTimeSeconds, returnToPool));
    }

    protected override void ProjectileDeactivateEnd()
    {
        if (edgeFallFx && edgeFallFx.gameObject.activeSelf)
            edgeFallFx.Deactivate();

        if (fizzOutFx && fizzOutFx.gameObject.activeSelf)
            fizzOutFx.Deactivate();
    }

    protected override void PlatformEdgeCollisionCheck(ref Vector3 velocity)
    {
        // True only on the first update after ground contact is lost, because wasCollidingBelow is
        // refreshed at the end of each UpdatePosition.
        if (wasCollidingBelow && !_isCollidingBelow)
        {
            fallOffPlatform = true;
            velocity = Vector3.zero;

            ProjectileImpact(null, null);
        }
    }

    public override bool ProjectileImpact(object impactWith, MoveCollisionInfo collisionInfo, bool destroyedByCharacterHit = false)
    {
        SaveImpact(impactWith);

        // Effects are skipped while a replay is being skipped, or once a deactivation coroutine
        // exists.
        if (!GameplayController.IsSkippingReplay && _deactivateCoroutine == null)
        {
            SpawnHitFx(impactWith == null, collisionInfo,-1,destroyedByCharacterHit);
        }
        // A null impactWith always ends the projectile. Character impacts end it only when
        // _impactCounter, checked after SaveImpact, equals totalHits.
        if (impactWith == null || _impactCounter == this._projectile.totalHits)
        {
            DeactivateProjectile();

            return true;
        }

        return false;
    }

    protected override void OnNotCollidingBelow()
    {
        _isCollidingBelow = false;
    }

    protected override void SpawnHitEnviromentFX(MoveCollisionInfo collisionInfo, float soundPitch)
    {
        FxActivator fx = hitEnvironmentFX;
        if (fallOffPlatform) { fx = edgeFallFx; }
        // outOfTime is checked last, so it wins if both flags are set.
        if (outOfTime) { fx = fizzOutFx; }

        if (fx)
        {
            fx.Activate();
            if (collisionInfo != null)
            {
                fx.transform.position = collisionInfo.position;
            }
            else
            {
                SetUpParticle(fx);
            }

            // -1 means no pitch override. Any other value pins the sound's pitch range to that
            // single value before it plays.
            if (soundPitch != -1f)
            {
                this.hitEnvironmentSound.maxPitch = soundPitch;
                this.hitEnvironmentSound.minPitch = soundPitch;

                Singleton<AudioManager>.Instance.PlayCharacterSound(
                    this.transform,
                    this.hitEnvironmentSound);
            }
            else
            {
                Singleton<AudioManager>.Instance.PlayCharacterSound(
                    this.transform,
                    this.hitEnvironmentSound);
            }
        }
    }

    protected override void UpdatePosition()
    {
        if (!_projectile.ignoreFriction)
        {
            this.ApplyFriction(ref _movementForce);
        }
        if (!_projectile.ignoreGravity)
        {
            _movementForce.y += _gravityVal;
        }

        Vector3 velocity = _movementForce * GameplayController.InputDeltaTime;
        if (velocity.y < 0f)
        {
            DownCollisions(ref velocity);
        }

        if (_projectile.destroyOnPlatformEdge)
        {
            PlatformEdgeCollisionCheck(ref velocity);
        }

        // On the first grounded frame, the platform's vertical displacement is added to the
        // falling velocity. On later grounded frames it replaces the vertical velocity, so the saw
        // rides the platform. Horizontal displacement is always added and then consumed by zeroing
        // it.
        if (_isCollidingBelow)
        {
            if(!wasCollidingBelow)
                velocity.y += _movingPlatformDisplacement.y;
            else
                velocity.y = _movingPlatformDisplacement.y;

            velocity.x += _movingPlatformDisplacement.x;
            _movingPlatformDisplacement = Vector2.zero;
        }
        _desiredPosition = _currentPosition + velocity;

        // Must stay last so the edge check on the next update compares against this frame's
        // contact.
        wasCollidingBelow = _isCollidingBelow;
    }

}

public class MexicanCircularSawProjectile : MexicanSimpleCircularSawProjectile {

    protected override void OnCollisionBelow(ref Vector3 displacement, float colliderRadius)
    {
        // Snaps down by the gap between the ground hit distance and the collider radius. Gaps
        // smaller than SMALL_VALUE are treated as zero.
        displacement.y = -Mathf.Abs(_groundHit.distance - colliderRadius);
        if (Mathf.Abs(displacement.y) < SMALL_VALUE)
        {
            displacement.y = 0f;
        }
        
        // Runs only on the first frame of contact, so platform registration and the landing effect
        // happen once per landing.
        if (!this._isCollidingBelow)
        {
            //Initial collision!
            MovingPlatform movingPlatform = _groundHit.collider.GetComponent<MovingPlatform>();
            if (movingPlatform != null)
            {
                registeredMovingPlatform = movingPlatform;
                movingPlatform.RegisterObject(this);
            }

            SpawnHitEnviromentFX(null, -1);
            

        }
        this._isCollidingBelow = true;
    }

    /// <summary>
    /// Overrides the base ground handling with no action. Grounding for this saw comes from
    /// OnCollisionBelow and UpdatePosition.
    /// </summary>
    protected override void HandleGroundCollision()
    {
    }
}
