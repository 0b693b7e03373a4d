/*
 * Car projectile whose body and wheels are kinematic rigidbodies driven by an animator while it is
 * active, and which break apart into physics pieces when it deactivates. Spawn stores the local
 * pose of the body and each wheel and turns off body-wheel collisions. DoUpdate runs the frame
 * logic on input frames and smooths the transform between them. DeactivateProjectileDelayed
 * releases the rigidbodies with impulse forces and torques, then runs the usual cleanup and waits.
 * ResetRigidbodies then restores the stored pose and turns the animator back on.
 */
using UnityEngine;
using System.Collections;

public class PimpCarProjectile : ProjectileController
{
    public Rigidbody[] wheels;
    public Rigidbody carBody;
    public Animator carAnimator;

    public Vector3 carHitGroundForce;
    /// <summary>
    /// Indexed like wheels, so it must be at least as long as wheels, or deactivation fails.
    /// </summary>
    public Vector3[] wheelHitGroundForces;
    public Vector3 carHitForceRandom;
    public Vector3 wheelHitGroundRandom;

    public Vector3 carHitGroundTorque;
    /// <summary>
    /// Indexed like wheels, with the same length rule.
    /// </summary>
    public Vector3[] wheelHitgroundTorques;

    /// <summary>
    /// Local poses captured on every Spawn. ResetRigidbodies writes them back so a reused car
    /// starts assembled.
    /// </summary>
    Vector3[] wheelLocalPositions;
    Quaternion[] wheelLocalRotation;
    Vector3 bodyLocalPosition;
    Quaternion bodyLocalRotation;

    

    public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
    {
        bodyLocalPosition = carBody.transform.localPosition;
        bodyLocalRotation = carBody.transform.localRotation;

        Collider carBodyCollier = carBody.GetComponent<Collider>();

        wheelLocalPositions = new Vector3[wheels.Length];
        wheelLocalRotation = new Quaternion[wheels.Length];
        for (int i = 0; i < wheels.Length; i++)
        {
            wheelLocalPositions[i] = wheels[i].transform.localPosition;
            wheelLocalRotation[i] = wheels[i].transform.localRotation;

            Collider wheelCollider = wheels[i].GetComponent<Collider>();
            
            // Stops the body collider and each wheel collider from colliding with each other,
            // including after they turn non-kinematic.
            Physics.IgnoreCollision(carBodyCollier, wheelCollider, true);
        }

        base.Spawn(projectile, owner, currentMove, position);
    }

    public override void DoUpdate(bool isInputFrame)
    {
        if (isInputFrame)
        {
            if (projectileDeactivated)
            {
                this._hurtBoxesActive = false;
            }
            else
            {
                this.HandleGroundCollision();
                this._currentFrame++;
                // Hurtboxes are live from activateColliderFrame up to, but not including,
                // deactivateColliderFrame. A negative end means no end, so 5 and 20 give frames 5
                // to 19.
                this._hurtBoxesActive = (this._currentFrame >= this._projectile.activateColliderFrame && (this._projectile.deactivateColliderFrame < 0 || this._currentFrame < this._projectile.deactivateColliderFrame));

                if(_hurtBoxesActive)
                {
                    // Sticky projectiles resting on ground only follow moving-platform
                    // displacement.
                    if (!this._projectile.sticky || !this._isCollidingBelow)
                    {
                        this.UpdatePosition();
                    }
                    else
                    {
                        this.AddMovingPlatformDisplacement();
                    }
                }
                this.UpdateProjectileLife();
            }
        }
        else
        {
            // Between input frames the transform is only interpolated between the current and
            // desired positions.
            _transform.position = GameplayController.Instance.SmoothPosition(_currentPosition, _desiredPosition);
        }                  
    }

    private Vector3 GetRandomForce(bool car)
    {
        Vector3 range = (car) ? carHitForceRandom : wheelHitGroundRandom;
        // Each axis is uniform within plus or minus its component. A range of (1,0,2) gives x in
        // [-1,1], y equal to 0 and z in [-2,2].
        return new Vector3(Random.Range(-range.x, range.x), Random.Range(-range.y, range.y), Random.Range(-range.z, range.z));
    }

    protected override IEnumerator DeactivateProjectileDelayed(float gameTimeSeconds, bool returnToPool = true)
    {
        // The animator is turned off first so it no longer drives the transforms that the
        // rigidbodies now move.
        carAnimator.enabled = false;

        carBody.isKinematic = false;
        carBody.AddForce(carHitGroundForce + GetRandomForce(true), ForceMode.Impulse);
        carBody.AddTorque(carHitGroundTorque, ForceMode.Impulse);

        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].isKinematic = false;
            wheels[i].AddForce(wheelHitGroundForces[i] + GetRandomForce(false), ForceMode.Impulse);
            wheels[i].AddTorque(wheelHitgroundTorques[i], ForceMode.Impulse);
        }

        SetProjectileDeactivated();

        _desiredPosition = _currentPosition;

        // Here the singleton slot is freed at the start, before any wait.
        if (_projectile.isSingleton && _projectile.lifeTimeType != ProjectileLifeTime.ControlledByCollision && !_projectile.singletonReturnToPoolOnlyOnDurationEnd)
        {
            _owner.RemoveProjectileSingleton(_projectile.singletonID, 0);
        }

        if (_startSoundInstance && _startSoundInstance.gameObject.activeSelf)
            _startSoundInstance.Deactivate();

        if (mainProjectileExtraFX && mainProjectileExtraFX.gameObject.activeSelf)
            mainProjectileExtraFX.StopEmission();

        TriggerProjectileDeactivated();

        DestroyHitBoxDrawers();

        if (gameTimeSeconds > 0 && _splashHurtBox != null)
        {
            _splashHurtBoxInstance = new HurtBoxInstance(_splashHurtBox);
            _splashHurtBoxInstance.Position = _hurtBoxes[0].Position;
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

        // Main effect emission stops only after the waits, so it keeps playing through the
        // break-apart.
        if (mainProjectileFX.gameObject.activeSelf)
            mainProjectileFX.StopEmission();

        if (returnToPool)
        {
            ShouldReturnToPool();
        }
        // Runs after the return to the pool is requested, putting the car back into its assembled
        // pose.
        ResetRigidbodies();
    }

    private void ResetRigidbodies()
    {
        carBody.isKinematic = true;
        carBody.transform.localPosition = bodyLocalPosition;
        carBody.transform.localRotation = bodyLocalRotation;

        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].isKinematic = true;
            wheels[i].transform.localPosition = wheelLocalPositions[i];
            wheels[i].transform.localRotation = wheelLocalRotation[i];
        }

        carAnimator.enabled = true;
    }
}
