/*
 * A reflector. Between the start frame and the end frame (end exclusive), each update scans every
 * projectile and reflects any active, shineable one owned by another character whose hit circle
 * overlaps a sphere around a body part. A reflection clones the projectile's info, raises damage
 * and speed by 1.2 and sends it back horizontally. The CastProjectile override spawns copies at
 * projectileImpactLocation, which ReflectProjectile sets just before casting. A dictionary counts
 * reflections along each chain, follows it through events and feeds an achievement check. Confirm
 * particles and sound play once per move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Shine : SimpleCustomMoveLogic
{
	private int shineStartFrame;

	private int shineEndFrame;

	private BodyPart shineBodyPart;

	private FxActivator shineConfirmParticle;

	private SoundEffect shineConfirmSoundEffect;

	private float shineRadius;

	private bool shineConfirmed;

	private ParticleInfo mainEffectPInfo;

	private Dictionary<ProjectileController, int> reflectedProjectiles;

	private Vector3 projectileImpactLocation;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[6]
		{
			new CustomMoveParameterDefinition
			{
				name = "Shine Start: ",
				type = CustomMoveParameterType.AnimationFrame
			},
			new CustomMoveParameterDefinition
			{
				name = "Shine End: ",
				type = CustomMoveParameterType.AnimationFrame
			},
			new CustomMoveParameterDefinition
			{
				name = "Shine Body Part: ",
				type = CustomMoveParameterType.BodyPartEnum
			},
			new CustomMoveParameterDefinition
			{
				name = "Shine radius: ",
				type = CustomMoveParameterType.Float
			},
			new CustomMoveParameterDefinition
			{
				name = "Shine Confirm Particle",
				type = CustomMoveParameterType.Object
			},
			new CustomMoveParameterDefinition
			{
				name = "Shine Confirm Sound",
				type = CustomMoveParameterType.SoundEffect
			}
		};
	}

	public override void Initialize(BrawlerCharacter bcc)
	{
		// The dictionary is created before base.Initialize; its initial capacity of 5 is only a
		// sizing hint.
		reflectedProjectiles = new Dictionary<ProjectileController, int>(5);
		base.Initialize(bcc);
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		LoadParameters(currentMove.Move);
		// Reset on each start, so the confirm effect plays once per move.
		shineConfirmed = false;
	}

	public override void BeforeMoveUpdate(CurrentMoveInfo currentMove)
	{
		Vector3 bodyPartPosition = base._character.HitBoxesScript.GetBodyPartPosition(shineBodyPart);
		// With start 4 and end 10, the active frames are 4 to 9.
		if (currentMove.currentFrame >= shineStartFrame && currentMove.currentFrame < shineEndFrame)
		{
			ShineLikeADiamond(bodyPartPosition, currentMove);
		}
	}

	private void SpawnShineConfirmParticles(CurrentMoveInfo currentMove)
	{
		if (!shineConfirmed)
		{
			// Parameters are loaded here when the particle is not loaded yet, since a hit confirm
			// can reach this before anything has been read.
			if (shineConfirmParticle == null)
			{
				LoadParameters(currentMove.Move);
			}
			FxActivator @object = ObjectPool.GetObject(shineConfirmParticle);
			@object.Spawn(base._character, mainEffectPInfo);
			shineConfirmed = true;
			SoundFxActivator soundFxActivator = Singleton<AudioManager>.Instance.PlayCharacterSound(base._character, shineConfirmSoundEffect, null);
			if (shineConfirmSoundEffect.autoKill)
			{
				currentMove.AddAutoKillSound(soundFxActivator);
			}
		}
	}

	private void LoadParameters(MoveInfo move)
	{
		shineStartFrame = move.GetCustomParameterAsInt(0);
		shineEndFrame = move.GetCustomParameterAsInt(1);
		shineBodyPart = move.GetCustomParameterAsBodyPart(2);
		shineRadius = move.GetCustomParameterAsFloat(3);
		shineConfirmParticle = ((GameObject)move.GetCustomParameterAsObject(4)).GetComponent<FxActivator>();
		shineConfirmSoundEffect = move.GetCustomParameterAsSoundEffect(5);
		// This needs the move to have at least one particle effect; the first is used to spawn the
		// confirm particle.
		mainEffectPInfo = move.particleEffects[0].particleEffect;
	}

	private void ShineLikeADiamond(Vector3 shineCenter, CurrentMoveInfo currentMove)
	{
		// The loop walks from the end, so if a reflection adds or removes entries at or past the
		// current index, the indices still to visit stay valid.
		for (int num = GameplayController.Instance.Projectiles.Count - 1; num >= 0; num--)
		{
			ProjectileController projectileController = GameplayController.Instance.Projectiles[num];
			if (!projectileController.ProjectileActive || !projectileController.shineable || !(projectileController.Owner != base._character))
			{
				continue;
			}
			float sqrMagnitude = (projectileController.CurrentPosition - shineCenter).sqrMagnitude;
			float num2 = (projectileController.HitBox != null) ? projectileController.HitBox.radius : 0f;
			// With shine radius 1.5 and hit box radius 0.5 the limit is 4. A squared distance of
			// 3.9 reflects, while 4.0 does not. A projectile without a hit box counts as a point.
			if (!(sqrMagnitude >= (shineRadius + num2) * (shineRadius + num2)))
			{
				ReflectProjectile(projectileController, currentMove);
			}
		}
	}

	public override void OnDrawGizmos()
	{
		// Draws the reflect sphere in the editor only during the active window.
		if (base._character.CurrentMove.currentFrame >= shineStartFrame && base._character.CurrentMove.currentFrame < shineEndFrame)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(base._character.HitBoxesScript.GetBodyPartPosition(shineBodyPart), shineRadius);
		}
	}

	public override void OnMoveHitConfirm(CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo)
	{
		SpawnShineConfirmParticles(currentMove);
	}

	private void ReflectProjectile(ProjectileController p, CurrentMoveInfo currentMove)
	{
		projectileImpactLocation = p.CurrentPosition;
		// The info is cloned so the original projectile's settings are not altered by the changes
		// below.
		Projectile projectile = (Projectile)p.ProjectileInfo.Clone();
		projectile.bodyPart = BodyPart.root;
		projectile.damageOnHit *= 1.2f;
		Vector3 initialMovementVector = p.InitialMovementVector;
		// The copy is cast in the reflector's facing, which multiplies X by its direction sign. Both
		// tests hold only for a right-facing reflector, so X is negated then and kept otherwise: the
		// projectile goes back the way it came either way. Y is kept.
		if ((initialMovementVector.x * (float)base._character.DirectionSign > 0f && initialMovementVector.x > 0f) || (initialMovementVector.x * (float)base._character.DirectionSign < 0f && initialMovementVector.x < 0f))
		{
			initialMovementVector.x = 0f - initialMovementVector.x;
		}
		// A vector of magnitude 10 leaves at 12.
		projectile.baseMovementForce.magnitude = initialMovementVector.magnitude * 1.2f;
		projectile.baseMovementForce.direction = initialMovementVector;
		if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByForceCharge)
		{
			// Force-charge lifetimes are switched to collision, so the copy's lifetime does not
			// depend on a charge.
			projectile.lifeTimeType = ProjectileLifeTime.ControlledByCollision;
		}
		int num = 0;
		// The chain count moves from the old controller to the new one, so reflecting the same
		// chain again raises it.
		if (reflectedProjectiles.ContainsKey(p))
		{
			num = reflectedProjectiles[p];
			reflectedProjectiles.Remove(p);
		}
		ProjectileController projectileController = currentMove.CastProjectile(projectile, base._character);
		SpawnShineConfirmParticles(currentMove);
		// Unhooks p before Reflected, so p's events no longer reach these handlers; the count is
		// moved to the new controller here instead.
		p.OnProjectileDeactivate -= OnProjectileDeactivated;
		p.OnProjectileReflected -= OnProjectileReflected;
		p.Reflected(projectileController);
		// The first reflection stores 1, and reflecting that copy again stores 2.
		reflectedProjectiles.Add(projectileController, num + 1);
		projectileController.OnProjectileDeactivate += OnProjectileDeactivated;
		projectileController.OnProjectileReflected += OnProjectileReflected;
		AchievementsManager.CheckDrifterReflectProjectileAchievement(num + 1, base._character);
	}

	/// <summary>
	/// Handles a tracked projectile that is reflected elsewhere. It carries the count and the
	/// handlers over to the replacement, so the chain keeps being followed.
	/// </summary>
	private void OnProjectileReflected(ProjectileController oldProjectile, ProjectileController newProjectile)
	{
		oldProjectile.OnProjectileDeactivate -= OnProjectileDeactivated;
		oldProjectile.OnProjectileReflected -= OnProjectileReflected;
		if (reflectedProjectiles.ContainsKey(oldProjectile))
		{
			int value = reflectedProjectiles[oldProjectile];
			reflectedProjectiles.Remove(oldProjectile);
			reflectedProjectiles.Add(newProjectile, value);
		}
		newProjectile.OnProjectileDeactivate += OnProjectileDeactivated;
		newProjectile.OnProjectileReflected += OnProjectileReflected;
	}

	/// <summary>
	/// Drops the entry and unhooks both handlers, so the dictionary does not hold on to deactivated
	/// controllers.
	/// </summary>
	private void OnProjectileDeactivated(ProjectileController projectile)
	{
		projectile.OnProjectileReflected -= OnProjectileReflected;
		projectile.OnProjectileDeactivate -= OnProjectileDeactivated;
		if (reflectedProjectiles.ContainsKey(projectile))
		{
			reflectedProjectiles.Remove(projectile);
		}
	}

	public override ProjectileController CastProjectile(Projectile projectile, CurrentMoveInfo currentMove)
	{
		if (projectile.projectilePrefab != null)
		{
			ProjectileController component = ObjectPool.GetObject(projectile.projectilePrefab).GetComponent<ProjectileController>();
			// The copy spawns where the reflected projectile was, rather than at a body part.
			component.Spawn(projectile, base._character, currentMove, projectileImpactLocation);
			return component;
		}
		return null;
	}

	public override void AddPrefabsToObjectPool(MoveInfo move, List<ObjectPool.PrefabAndCount> cache)
	{
		base.AddPrefabsToObjectPool(move, cache);
		// Pre-warms the pool with two confirm particles for this move.
		cache.Add(new ObjectPool.PrefabAndCount
		{
			prefab = (GameObject)move.GetCustomParameterAsObject(4),
			count = 2
		});
	}
}
