/*
 * Poison rain built on ThunderProjectile. When activated vertically it stops, casts a ray down to
 * the ground and fills the gap below with a column of circular hurtboxes. On activation a gameplay
 * coroutine adds the hurtboxes one at a time at activationSpeed. Afterwards, DoUpdate recasts on
 * every input frame and rebuilds the whole column at once when its length or the ground collider
 * changes. gpCoroutine marks a timed build in progress. DeactivateProjectile stops the rain sound,
 * that coroutine and the particles.
 */
using UnityEngine;
using System.Collections;

public class PoisonRainProjectile : ThunderProjectile
{
    /// <summary>
    /// Number of hurtboxes on the projectile asset. Multiplied by the radius, it sets the ray
    /// length.
    /// </summary>
    int maxhurtboxCount;
    GameplayCoroutine gpCoroutine;
    /// <summary>
    /// Target column length read by ActivateHurtBoxCR while it loops. Changing it during a build
    /// changes how far that build goes.
    /// </summary>
    int activeHurtboxCount;

    bool hitGround;

    SoundFxActivator rainSound;

    [Tooltip("Frames between hurtbox activations")]
    public float activationSpeed = 15;

    public override void Spawn(Projectile projectile, BrawlerCharacter character, CurrentMoveInfo currentMove, Vector3 position)
    {
        // Read before base.Spawn so it is ready for any activation the base triggers.
        maxhurtboxCount = projectile.hurtBoxes.Length;

        rainSound = null;

        base.Spawn(projectile, character, currentMove, position);
    }

    protected override void ActivateHurtBoxes(float hurtBoxRadius, int hurtBoxesCount)
    {
        this.activeHurtboxCount = hurtBoxesCount;
        gpCoroutine = GameplayController.Instance.StartGameplayCoroutine(ActivateHurtBoxCR(hurtBoxRadius, false));
    }

    public override void DeactivateProjectile(bool forceNow = false, bool captured = false)
    {
        base.DeactivateProjectile(forceNow, captured);

        if (rainSound != null)
        {
            rainSound.Deactivate();
        }

        if (gpCoroutine != null)
        {
            GameplayController.Instance.StopGameplayCoroutine(gpCoroutine);
            gpCoroutine = null;
        }
        // Particles are hidden on every deactivation. ActivateVertical turns them back on.
        for (int i = 0; i < thunderParticles.Length; i++)
        {
            thunderParticles[i].gameObject.SetActive(false);
        }
    }

    public override void UpdateHurtboxPosition()
    {
        Vector3 center = this.CurrentPosition;
        for (int i = 0, i_Max = _hurtBoxes.Length; i < i_Max; ++i)
        {
            HurtBoxInstance hurtBoxInstance= _hurtBoxes[i];
            if (hurtBoxInstance != null)
            {
                // x offsets are mirrored by the travel direction. Column boxes have offset (0,
                // -i*radius), so each sits one radius below the previous one.
                hurtBoxInstance.Position = center + new Vector3(hurtBoxInstance.HurtBox.offSet.x * Mathf.Sign((float)this._movementDirection), hurtBoxInstance.HurtBox.offSet.y, 0f);
            }
        }
        if(_splashHurtBoxInstance != null)
        {
            // The splash hurtbox follows the topmost box.
            _splashHurtBoxInstance.Position = _hurtBoxes[0].Position;
        }
    }

    private IEnumerator ActivateHurtBoxCR(float hurtBoxRadius, bool instant)
    {
        // Each run starts from an empty column. The arrays grow by one per step and the existing
        // entries are copied in.
        _hurtBoxes = new HurtBoxInstance[0];
        if (ManagerBase<HitBoxDrawerManager>.Instance.ShowHurtBoxes)
        {
            this._hurtBoxDrawers = new HitBoxDrawerHelper[0];
        }

        for (int i = 0; i < this.activeHurtboxCount; i++)
        {
            if(!instant)
                yield return new WaitForGameplayFrames(Mathf.RoundToInt(60f / activationSpeed));

            HurtBoxInstance[] newHurtBoxes = new HurtBoxInstance[i + 1];
            HitBoxDrawerHelper[] newHurtBoxDrawers = new HitBoxDrawerHelper[i + 1];
            if (i > 0)
            {
                System.Array.Copy(_hurtBoxes, newHurtBoxes, i);
            }
            _hurtBoxes = newHurtBoxes;
            if (ManagerBase<HitBoxDrawerManager>.Instance.ShowHurtBoxes)
            {
                if (i > 0)
                {
                    System.Array.Copy(_hurtBoxDrawers, newHurtBoxDrawers, i);
                }
                this._hurtBoxDrawers = newHurtBoxDrawers;
                this._hurtBoxDrawers[i] = ManagerBase<HitBoxDrawerManager>.Instance.InstantiateHitBoxDrawer(true);
            }
            HurtBox hurt = new HurtBox();
            hurt.shape = HitBoxShape.circle;
            hurt.radius = hurtBoxRadius;
            // Box i is i radii below the projectile, so neighbouring circles overlap by half their
            // diameter.
            hurt.offSet = new Vector2(0, -i * hurtBoxRadius);

            this._hurtBoxes[i] = new HurtBoxInstance(hurt);

            UpdateHurtboxPosition();
        }

        // The ground effect appears only after the column is complete, and only if the ray found
        // ground.
        if(hitGround && hitEnvironmentFX && !hitEnvironmentFX.gameObject.activeInHierarchy)
        {
            ActivateHitGroundEffect();
        }

        // Clearing the handle marks that no timed build is running.
        gpCoroutine = null;
    }

    public override void DoUpdate(bool isInputFrame)
    {
        base.DoUpdate(isInputFrame);

        if (isInputFrame)
        {
            // Recasts only while colliders are active, starting the frame after
            // activateColliderFrame.
            if (_currentFrame > _projectile.activateColliderFrame)
            {
                if (_projectile.deactivateColliderFrame < 0 || _currentFrame < _projectile.deactivateColliderFrame)
                {
                    Vector3 rayOrigin = new Vector3(this.CurrentPosition.x, _rayYOrigin);

                    float hurtBoxRadius = hurtBoxWidth * 0.5f;

                    RaycastHit ray;
                    // The ray is maxhurtboxCount radii long, so ground beyond that leaves the
                    // column as it is.
                    if (NordevexTools.Raycast(rayOrigin, Vector3.down, maxhurtboxCount * hurtBoxRadius, GameplayController.GAMEPLAY_CONFIG.groundLayerMask, out ray, Color.blue))
                    {
                        float distance = this.CurrentPosition.y - ray.point.y;

                        // For example, 2.3 units above ground with radius 0.5 gives 4 boxes.
                        int hurtBoxes = Mathf.FloorToInt(distance / hurtBoxRadius);
                        if (hurtBoxes != activeHurtboxCount || ray.collider != _hitInfo.collider)
                        {
                            _hitInfo = ray;
                            if (gpCoroutine != null)
                            {
                                GameplayController.Instance.StopGameplayCoroutine(gpCoroutine);
                                gpCoroutine = null;
                            }

                            this.activeHurtboxCount = hurtBoxes;
                            GameplayController.Instance.StartGameplayCoroutine(ActivateHurtBoxCR(hurtBoxRadius, true));
                        }

                        if (hitEnvironmentFX && hitEnvironmentFX.gameObject.activeInHierarchy)
                        {
                            // The ground effect is kept on the current hit point, for example
                            // while the ground moves.
                            hitEnvironmentFX.transform.position = ray.point;
                        }
                    }
                }
            }
        }
    }

    protected override void ActivateVertical()
    {
        Vector3 rayOrigin = new Vector3(this.CurrentPosition.x, _rayYOrigin);

        float hurtBoxRadius = hurtBoxWidth * 0.5f;
        
        hitGround = false;
        // On a hit the result is kept in _hitInfo, which DoUpdate compares against to detect a
        // change of ground collider.
        if (NordevexTools.Raycast(rayOrigin, Vector3.down, maxhurtboxCount * hurtBoxRadius, GameplayController.GAMEPLAY_CONFIG.groundLayerMask, out _hitInfo, Color.blue))
        {

            float distance = this.CurrentPosition.y - _hitInfo.point.y;

            int hurtBoxes = Mathf.FloorToInt(distance / hurtBoxRadius);

            ActivateHurtBoxes(hurtBoxRadius, hurtBoxes);

            for (int i = 0, i_Max = thunderParticles.Length; i < i_Max; ++i)
            {
                ParticleSystem particle = thunderParticles[i];
                ParticleSystem.TriggerModule trigger = particle.trigger;
                // Particles report only when they enter the hit ground collider.
                trigger.enter = ParticleSystemOverlapAction.Callback;
                trigger.exit = ParticleSystemOverlapAction.Ignore;
                trigger.inside = ParticleSystemOverlapAction.Ignore;
                trigger.outside = ParticleSystemOverlapAction.Ignore;
                trigger.SetCollider(0, _hitInfo.collider);
                trigger.enabled = true;
            }
            hitGround = true;
        }
        else
        {
            // With no ground in range, the current hurtbox array length is used as the count.
            ActivateHurtBoxes(hurtBoxRadius, _hurtBoxes.Length);
        }


        for (int i = 0, i_Max = thunderParticles.Length; i < i_Max; ++i)
        {
            ParticleSystem particle = thunderParticles[i];
            particle.gameObject.SetActive(true);
        }

        rainSound = Singleton<AudioManager>.Instance.PlayCharacterSound(
            this.transform,
            thunderSound);

        // The projectile stays where it activated.
        _movementForce = Vector3.zero;
        _desiredPosition = _currentPosition;
    }
}
