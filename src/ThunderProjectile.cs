/*
 * Lightning projectile. On spawn it fixes a ray origin above the caster. On the input frame set as
 * the collider frame, it casts down to the ground and builds a column of circular hurt boxes
 * reaching the hit point, then plays the strike and its sound and stops moving. Its particles are
 * set to die where they enter the struck ground collider, and the ground effect is moved to the
 * hit point. If the ray finds no ground, the strike still plays but ActivateHurtBoxes is skipped.
 */
using UnityEngine;
using System;
using URandom = UnityEngine.Random;
using Rewired;

public class ThunderProjectile : ProjectileController
{
	public FxActivator thunderStrike;
	public SoundEffect thunderSound;
    public float hurtBoxWidth = 1.2f;
	public float rayCastHeight = 4f;
	public ParticleSystem[] thunderParticles;

    protected float _rayYOrigin;

	ParticleSystem.Particle[] _particles;
	protected RaycastHit _hitInfo;

	#region ProjectileController Methods

	public override void Spawn(Projectile projectile, BrawlerCharacter character, CurrentMoveInfo currentMove, Vector3 position)
	{
		base.Spawn(projectile, character, currentMove, position);
		// Fixed at spawn from the caster's height, so later caster movement does not shift where
		// the ray starts.
		_rayYOrigin = character.Movement.CurrentPosition.y + rayCastHeight;
	}

	public override void DoUpdate(bool isInputFrame)
	{
		base.DoUpdate(isInputFrame);
		if (isInputFrame && ProjectileActive)
		{
			if (_currentFrame == _projectile.activateColliderFrame)
			{
				ActivateVertical();
			}
		}
	}

	public override void DeactivateProjectile(bool forceNow = false, bool captured = false)
	{
		if (thunderStrike.gameObject.activeSelf)
			thunderStrike.StopEmission(forceParticlesToEnd:false);

		base.DeactivateProjectile(forceNow, captured);
	}

	/// <summary>
	/// Ground contact triggers nothing for this projectile; both paths just return.
	/// </summary>
	protected override void HandleGroundCollision()
	{
		if (_isCollidingBelow)
		{
			return;
		}
	}
	#endregion

	protected virtual void ActivateVertical()
	{

		Vector3 rayOrigin = new Vector3(CurrentPosition.x, _rayYOrigin, 0);
		float halfBoxWidth = hurtBoxWidth * .5f;
		// Casts against the ground layer mask with no length limit.
		if (NordevexTools.Raycast(rayOrigin, Vector3.down, float.PositiveInfinity, GameplayController.GAMEPLAY_CONFIG.groundLayerMask,out _hitInfo, Color.blue))
		{
			float distance = CurrentPosition.y - _hitInfo.point.y;
			// One circle per half width of distance: with hurtBoxWidth 1.2 and the ground 3 units
			// below the projectile, halfBoxWidth is 0.6 and 5 circles are made; any leftover
			// shorter than a half width gets no circle.
			int hurtBoxesCount = Mathf.FloorToInt(distance / halfBoxWidth);
			ActivateHurtBoxes(halfBoxWidth, hurtBoxesCount);
			for (int i = 0, count = thunderParticles.Length; i < count; i++)
			{
				var ts = thunderParticles[i];
				ParticleSystem.TriggerModule trigger = ts.trigger;
				trigger.enter = ParticleSystemOverlapAction.Kill;
				trigger.exit = ParticleSystemOverlapAction.Ignore;
				trigger.inside = ParticleSystemOverlapAction.Ignore;
				trigger.outside = ParticleSystemOverlapAction.Ignore;
				// Killing particles as they enter the struck ground collider keeps the bolt from
				// passing through it.
				trigger.SetCollider(0, _hitInfo.collider);
				trigger.enabled = true;
			}
			ActivateHitGroundEffect();
		}
		thunderStrike.Activate();
		Singleton<AudioManager>.Instance.PlayCharacterSound(transform, thunderSound);
		// Clearing the force and the desired position holds the projectile at the strike point.
		_movementForce = Vector3.zero;
		_desiredPosition = _currentPosition;
	}

	protected void ActivateHitGroundEffect() 
	{
		if ((bool)hitEnvironmentFX) {
			hitEnvironmentFX.transform.position = _hitInfo.point;
			hitEnvironmentFX.Activate ();
		} 
	}

    /// <summary>
    /// Replaces the hurt box array with new circles of the given radius at y offsets 0, -r, -2r and
    /// so on, so neighbouring circles overlap; their positions are then refreshed.
    /// </summary>
    protected virtual void ActivateHurtBoxes(float hurtBoxRadius, int hurtBoxesCount)
    {
        _hurtBoxes = new HurtBoxInstance[hurtBoxesCount];
        for (int i = 0; i < hurtBoxesCount; i++)
        {
            HurtBox hurtBox = new HurtBox();
            hurtBox.shape = HitBoxShape.circle;
            hurtBox.radius = hurtBoxRadius;
            hurtBox.offSet = new Vector2(0, -i * hurtBoxRadius);
            _hurtBoxes[i] = new HurtBoxInstance(hurtBox);
        }
        UpdateHurtboxPosition();
    }
}
