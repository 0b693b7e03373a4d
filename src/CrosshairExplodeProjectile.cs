/*
 * A projectile that sets off a large explosion effect and sound once it is active with live
 * hurtboxes, then holds still where it exploded. The check runs only on input frames, and only
 * while the owner is still performing the move that launched the projectile. The explosion effect
 * is stopped again when the projectile deactivates.
 */
using UnityEngine;

public class CrosshairExplodeProjectile : ProjectileController
{
    public FxActivator largeExplosion;
    public SoundEffect explosionSound;

    public override void Spawn(Projectile projectile, BrawlerCharacter character, CurrentMoveInfo currentMove, Vector3 position)
    {
        base.Spawn(projectile, character, currentMove, position);
    }

    public override void DoUpdate(bool isInputFrame)
    {
        base.DoUpdate(isInputFrame);

        if (isInputFrame)
        {
            if (ProjectileActive)
            {
                // The explosion is triggered only while its effect object is inactive, so an
                // effect that is already showing is not restarted.
                if (!largeExplosion.gameObject.activeSelf)
                {
                    if (_hurtBoxesActive)
                    {
                        // Make sure the Attack on Player 2 does not Hit the player Crosshair. Wrote at the end of the project
                        if (_owner.CurrentMove.Move == _ownerMove)
                            ActivateExplosion();
                    }
                }   
            }
        }
    }

    public override void DeactivateProjectile(bool forceNow = false, bool captured = false)
    {
        if(largeExplosion.gameObject.activeSelf)
            largeExplosion.StopEmission();
        
        base.DeactivateProjectile(forceNow, captured);
    }

    /// <summary>
    /// Overrides the base ground handling without calling it, so ground contact never changes this
    /// projectile's course; both branches simply return.
    /// </summary>
    protected override void HandleGroundCollision()
    {
        if (_isCollidingBelow)
        {
            return;
        }
    }

    private void ActivateExplosion()
    {
        largeExplosion.Activate();
        Singleton<AudioManager>.Instance.PlayCharacterSound(transform, explosionSound);

        //we stop moving the by by the environment
        _movementForce = Vector3.zero;
        // Zeroing the force and pinning the desired position to the current one keeps the
        // projectile where it exploded.
        _desiredPosition = _currentPosition;
    }
}
