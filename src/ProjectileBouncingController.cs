using UnityEngine;

public class ProjectileBouncingController : ProjectileController
{
  public float speedMultiplierOnBounce = 0.5f; // speed of bounce on hitting an object (multiplies force)
  public float minForceToConsiderABounce = 0.3f; // minimum force to allow a second bounce
  public float minForceToPlaySound = 10f; // minimum force to play simple impact sound
  public float minTimeBetweenBounces = 0.3f; // minimum time before a new collision and bounce should happen (throttle)

  // variables //
  private Vector3? horizontalCollisionNormal = null; // stores normal of horizontal/wall collision 
  private Vector3? verticalCollisionNormal = null; // stores normal of vertical/floor collision 
  private int bounceCount = 0;

  public override void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
  {
    base.Spawn(projectile, owner, currentMove, position);
    bounceCount = 0;
  }

  protected override void HandleGroundCollision()
  {
    if (_isCollidingBelow == true)
    {
      // Squared magnitudes are compared to avoid a square root; force at or below the threshold
      // ends the bouncing.
      if (_movementForce.sqrMagnitude > minForceToConsiderABounce * minForceToConsiderABounce)
      {
        // perform speed mutiplication and bounce
        Vector3 newMovementForce = Vector3.Reflect(_movementForce, Vector3.up);
        // Reflecting off up flips the vertical part; at 0.5 a force of 20 becomes 10.
        newMovementForce *= speedMultiplierOnBounce;
        _movementForce = newMovementForce;

        // Cleared so the same contact is not handled twice.
        _isCollidingBelow = false;
        bounceCount++;

        // Pitch rises 0.2 per bounce: bounces 1 and 2 give 1.0, bounce 5 gives 1.8, then it stays
        // capped.
        float pitch = Mathf.Clamp(0.8f + bounceCount * 0.2f, 1.0f, 1.8f);

        // The check uses the force after damping, so a bounce can be silent.
        if (_movementForce.sqrMagnitude > (minForceToPlaySound * minForceToPlaySound))
        {
          SpawnHitFx(true, null, pitch, false);
        }
      }
      else
      {
        SpawnHitFx(false, null, -1f, false);
        ProjectileImpact(null, null, false);
        DeactivateProjectile(false, false);
        // Damage applies only when the ground hit has a collider.
        if (_groundHit.collider)
        {
          ExplodeWithDamage();
        }
      }
    }
  }
}
