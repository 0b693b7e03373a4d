/*
 * Makes a move's availability and projectile depend on the projectile a CameoCharacter has
 * captured. Entry fails when the character is not a CameoCharacter or when the captured type is 0.
 * Otherwise the move's boolean parameter 0 picks whether it serves the listed group of types or
 * every other type. CastProjectile spawns only projectiles whose captured type matches the current
 * one.
 */
using UnityEngine;

public class ProjectileSpawnPerCharacter : SimpleCustomMoveLogic
{
	private CameoCharacter _cameoCharacter;

	public override void Initialize(BrawlerCharacter bc)
	{
		base.Initialize(bc);
		if (bc is CameoCharacter)
		{
			_cameoCharacter = (bc as CameoCharacter);
		}
		else
		{
			Debug.LogError("ProjectileSpawnPerCharacter only works on CameoCharacter");
		}
	}

	public override bool CustomEntryCondition(MoveInfo move)
	{
		if ((bool)_cameoCharacter && _cameoCharacter.CapturedProjectileType != 0)
		{
			bool customParameterAsBool = move.GetCustomParameterAsBool(0);
			// Captured OlafIce with parameter true allows entry, and the same with false refuses
			// it. A type outside the list reverses both answers.
			if (_cameoCharacter.CapturedProjectileType == CameoCapturedProjectileType.CondorBouncingGrenade || _cameoCharacter.CapturedProjectileType == CameoCapturedProjectileType.FeathersBomb || _cameoCharacter.CapturedProjectileType == CameoCapturedProjectileType.YookaWater || _cameoCharacter.CapturedProjectileType == CameoCapturedProjectileType.SenatorFireworks || _cameoCharacter.CapturedProjectileType == CameoCapturedProjectileType.OlafIce)
			{
				return customParameterAsBool;
			}
			return !customParameterAsBool;
		}
		return false;
	}

	public override ProjectileController CastProjectile(Projectile projectile, CurrentMoveInfo currentMove)
	{
		ProjectileController result = null;
		if (_cameoCharacter.CapturedProjectileType == projectile.capturedProjectileType)
		{
			result = currentMove.SpawnProjectile(projectile, _cameoCharacter);
			if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByValue)
			{
				// Only value-controlled lifetimes start a cooldown, using the projectile's base
				// duration.
				_cameoCharacter.SetProjectileCooldown(projectile.baseDuration);
			}
		}
		return result;
	}
}
