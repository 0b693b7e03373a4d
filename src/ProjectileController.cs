/*
 * Runs one pooled projectile from spawn to its return to the pool. Spawn reads a Projectile config
 * and the owner's current move, and uses any forwarded charge data to set launch force, lifetime
 * and damage. It then places the object and its hurt boxes and registers the projectile with
 * GameplayController. When DoUpdate runs on an input frame it advances the frame count, opens the
 * hurt-box window, applies friction and gravity to a desired position, checks ground and platform
 * edges, and ticks the lifetime; between input frames it only interpolates the transform. Impacts
 * go through ProjectileImpact, which records the hit, spawns effects and can start
 * DeactivateProjectileDelayed, which stops effects, can keep a splash hurt box alive for a while,
 * hides the object and sets CanReturnToPool before ReturnProjectileToPool hands it back to
 * ObjectPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// OnCollisionBelow registers the projectile with a MovingPlatform it lands on;
/// SetMovingPlatformDisplacement stores that platform's displacement, and
/// AddMovingPlatformDisplacement applies it once and then clears it.
/// </summary>
public class ProjectileController : MonoBehaviour, IMovingPlatformReceiverInterface
{
	/// <summary>
	/// Reflected raises this with the current projectile and its replacement, then deactivates the
	/// current one immediately.
	/// </summary>
	public delegate void ProjectileReflect(ProjectileController oldProjectile, ProjectileController newProjectile);

	public event ProjectileReflect OnProjectileReflected;
	/// <summary>
	/// Raised by TriggerProjectileDeactivated at the start of deactivation; ReturnProjectileToPool
	/// clears every subscriber, so a reused instance starts with none.
	/// </summary>
	public event Action<ProjectileController> OnProjectileDeactivate;
	protected const float SMALL_VALUE = 0.0001f;
	public FxActivator mainProjectileFX;
	public FxActivator mainProjectileExtraFX;
	/// <summary>
	/// All entries are hidden on Spawn and activated together on a character hit.
	/// </summary>
	public FxActivator[] hitConfirmFX;
	public FxActivator hitEnvironmentFX;
	public FxActivator destroyedByCharacterFX;
	[Header("Sounds")]
	public SoundEffect startSound;
	[Tooltip("Opponent hit type.")]
	public HitSoundType hitConfirmSound;
	[Tooltip("Sound used when particle hit something.")]
	public SoundEffect hitSound;
	[Tooltip("Sound used when particle hit environment instead of 'Hit Sound'.")]
	public SoundEffect hitEnvironmentSound;
	[Header("Optional")]
	public TrailRenderer[] trailRenderers;
	[Header("Yooka Capture")]
	public CameoCapturedProjectileType cameoCapturedType;
	/// <summary>
	/// First choice in GetCapturedEffect; if it is unset, the other effect fields are tried in
	/// turn.
	/// </summary>
	public FxActivator capturedFX;
	[Space(30f)]
	protected Projectile _projectile;
	protected BrawlerCharacter _owner;
	protected MoveInfo _ownerMove;
	protected Transform _transform;
	protected HurtBoxInstance[] _hurtBoxes;
	protected HitBox _hitBox;
	/// <summary>
	/// Maps each object hit to the GameplayFrame of its latest hit, and ObjectRehitOk reads it to
	/// allow rehits; Spawn clears it rather than reallocating it.
	/// </summary>
	protected Dictionary<object, int> _objectsHit;
	protected Vector3 _movementForce;
	private ForwarddedDataComponent _particleSystemref;
	/// <summary>
	/// ResetFlags sets this to -1, so the first input-frame increment makes the first active frame
	/// 0.
	/// </summary>
	protected int _currentFrame;
	protected bool _isCollidingBelow;
	protected RaycastHit _groundHit;
	/// <summary>
	/// Seconds left, reduced by InputDeltaTime on each non-deactivated input frame; reaching zero
	/// or below ends the projectile.
	/// </summary>
	protected float _lifeTimer;
	protected bool projectileDeactivated;
	private int _impactFrameCounter;
	/// <summary>
	/// Vertical velocity change per input frame, computed once in Spawn as gravity times weight
	/// times InputDeltaTime.
	/// </summary>
	protected float _gravityVal;
	/// <summary>
	/// Charge ratio in 0..1; it scales the lifetime, the launch force and, through GetHitDamage,
	/// the damage.
	/// </summary>
	protected float _chargePercent;
	/// <summary>
	/// Counts non-null impacts; ProjectileImpact ends the projectile when it equals totalHits.
	/// </summary>
	protected float _impactCounter;
	protected bool _hurtBoxesActive;
	/// <summary>
	/// Non-null while a deactivation is pending; it stops DeactivateProjectile from starting a
	/// second one and suppresses hit effects in ProjectileImpact.
	/// </summary>
	protected GameplayCoroutine _deactivateCoroutine;
	protected HurtBox _splashHurtBox;
	protected HurtBoxInstance _splashHurtBoxInstance;
	protected Vector3 initialMovementForce;
	/// <summary>
	/// Either +1 or -1; it mirrors the casting offset, the particle offsets and the hurt-box x
	/// offsets for left-moving projectiles.
	/// </summary>
	protected int _movementDirection;
	/// <summary>
	/// Used with _platformBelow by PlatformEdgeCollisionCheck to remember the first platform found
	/// under the projectile.
	/// </summary>
	private bool _platformSet;
	private Transform _platformBelow;
	protected SoundFxActivator _startSoundInstance;
	public bool shineable = true;
	/// <summary>
	/// The position committed on the last input frame; _desiredPosition is the target for the next
	/// one, and the transform is interpolated between the two until CorrectPositionForInputFrame
	/// commits the target.
	/// </summary>
	protected Vector3 _currentPosition;
	protected Vector3 _desiredPosition;
	protected Vector3 _movingPlatformDisplacement;
	protected bool _hitBoxDrawersInitialized;
	protected bool _hurtBoxDrawersInitialized;
	protected HitBoxDrawerHelper[] _hurtBoxDrawers;
	protected HitBoxDrawerHelper _splashHurtBoxDrawer;
	protected MovingPlatform registeredMovingPlatform;

	public Vector3 CurrentPosition
	{
		get
		{
			return _currentPosition;
		}
	}

	public Vector3 InitialMovementVector
	{
		get
		{
			return initialMovementForce;
		}
	}

	public virtual bool ProjectileActive
	{
		get
		{
			return !projectileDeactivated;
		}
	}

	public bool CanReturnToPool { get; protected set; }

	public Projectile ProjectileInfo
	{
		get
		{
			return _projectile;
		}
	}

	public BrawlerCharacter Owner
	{
		get
		{
			return _owner;
		}
	}

	public MoveInfo OwnerMove
	{
		get
		{
			return _ownerMove;
		}
	}

	public HitBox HitBox
	{
		get
		{
			return _hitBox;
		}
	}

	public HurtBoxInstance SplashHurtBox
	{
		get
		{
			return _splashHurtBoxInstance;
		}
	}

	public Vector3 MovementForce
	{
		get
		{
			return _movementForce;
		}
	}

	private float ChargePercent(MoveInfo previousChargeMove)
	{
		return 1f;
	}

	/// <summary>
	/// Spawn recomputes both fields, so a force set here lasts only until the next Spawn.
	/// </summary>
	public virtual void Setup(Vector3 mForce)
	{
		_movementForce = (initialMovementForce = mForce);
	}

	public CharacterID GetOwnerCharacter()
	{
		return _owner.HeroInfo.characterID;
	}

	/// <summary>
	/// The order matters: flags are reset, lifetime and force are derived, the direction sign is
	/// fixed, and only then are the particles and hurt boxes mirrored and placed from that sign.
	/// </summary>
	public virtual void Spawn(Projectile projectile, BrawlerCharacter owner, CurrentMoveInfo currentMove, Vector3 position)
	{
		_projectile = projectile;
		_owner = owner;
		_ownerMove = currentMove.Move;
		if (!_transform)
		{
			_transform = base.transform;
		}
		// A pooled instance still holds the flags from its previous life, so they are cleared
		// before anything reads them.
		ResetFlags();
		// ControlledByValue starts from baseDuration, while ControlledByCollision gets 60 seconds
		// as an upper bound on a projectile that never collides.
		if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByValue)
		{
			_lifeTimer = projectile.baseDuration;
		}
		else if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByCollision)
		{
			_lifeTimer = 60f;
		}
		mainProjectileFX.Activate();
		if ((bool)mainProjectileExtraFX)
		{
			mainProjectileExtraFX.Activate();
		}
		for (int i = 0; i < hitConfirmFX.Length; i++)
		{
			hitConfirmFX[i].gameObject.SetActive(false);
		}
		// Clearing the trails stops a reused instance from drawing a streak from where it last
		// was.
		for (int i = 0; i < trailRenderers.Length; i++)
		{
			trailRenderers[i].Clear();
		}
		_gravityVal = GameplayController.GAMEPLAY_CONFIG.gravity * _projectile.weight * GameplayController.InputDeltaTime;
		if (_objectsHit == null)
		{
			_objectsHit = new Dictionary<object, int>(5);
		}
		else
		{
			_objectsHit.Clear();
		}
		// A particle entry forwarded by the move is fetched with GetAndRemove, and CleanUp is
		// called on it if one exists.
		if ((bool)_ownerMove && currentMove.forwardedData != null)
		{
			_particleSystemref = currentMove.forwardedData.GetAndRemove(ForwardDataMode.ParticleData);
			if (_particleSystemref != null)
			{
				_particleSystemref.CleanUp();
			}
		}
		// The base force is the normalized direction scaled by the magnitude; a direction of (3,4)
		// with a magnitude of 10 gives (6,8).
		float magnitude = projectile.baseMovementForce.magnitude;
		Vector2 vector = projectile.baseMovementForce.direction.normalized;
		vector *= magnitude;
		_chargePercent = 0f;
		// The charge frame info is taken from ChargeMoveData first;
		// ContinueWithCurrentFrameAndCharge is only tried when that entry is missing or is not a
		// ChargeFrameInfo.
		if ((bool)_ownerMove && currentMove.forwardedData != null)
		{
			Vector2 vector2 = default(Vector2);
			Vector2 vector3 = default(Vector2);
			ChargeFrameInfo chargeFrameInfo = null;
			ForwarddedDataComponent andRemove = currentMove.forwardedData.GetAndRemove(ForwardDataMode.ChargeMoveData);
			if (andRemove != null && andRemove is ChargeFrameInfo)
			{
				chargeFrameInfo = (ChargeFrameInfo)andRemove;
			}
			else
			{
				ForwarddedDataComponent andRemove2 = currentMove.forwardedData.GetAndRemove(ForwardDataMode.ContinueWithCurrentFrameAndCharge);
				if (andRemove2 != null && andRemove2 is ChargeFrameInfo)
				{
					chargeFrameInfo = (ChargeFrameInfo)andRemove2;
				}
			}
			if (chargeFrameInfo != null)
			{
				// A charge released at frame 15 of 30 gives 0.5; longer holds are capped at 1.
				_chargePercent = Mathf.Min((float)chargeFrameInfo.endedFrame / (float)chargeFrameInfo.totalFrames, 1f);
				if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByValue || projectile.lifeTimeType == ProjectileLifeTime.ControlledByTimeAndForceCharge)
				{
					// The lifetime is interpolated between the base and max durations; base 2, max
					// 4 and a charge of 0.5 give 3 seconds.
					_lifeTimer = projectile.baseDuration + (projectile.maxDuration - projectile.baseDuration) * _chargePercent;
				}
				if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByForceCharge || projectile.lifeTimeType == ProjectileLifeTime.ControlledByTimeAndForceCharge)
				{
					if (projectile.lifeTimeType == ProjectileLifeTime.ControlledByForceCharge)
					{
						// ControlledByForceCharge does not time out in practice; 100 seconds acts
						// as a far upper bound.
						_lifeTimer = 100f;
					}
					if (projectile.forceIncreaseType == ProjectileMovementIncreaseType.OnDiagonal)
					{
						if (projectile.flyInControllerDirection)
						{
							vector2 = owner.Controller.ForceByControllerDirection(projectile.baseMovementForce, null, null);
							vector3 = owner.Controller.ForceByControllerDirection(projectile.maxMovementForce, null, null);
						}
						else
						{
							vector2 = new Vector2(projectile.baseMovementForce.GetForceOnX, projectile.baseMovementForce.GetForceOnY);
							vector3 = new Vector2(projectile.maxMovementForce.GetForceOnX, projectile.maxMovementForce.GetForceOnY);
						}
						// Each component grows by the absolute base-to-max gap times the charge,
						// so it only ever increases; a base x of 5, a max x of 9 and a charge of
						// 0.5 give 7.
						vector = new Vector2(vector2.x + Mathf.Abs(vector2.x - vector3.x) * _chargePercent, vector2.y + Mathf.Abs(vector2.y - vector3.y) * _chargePercent);
					}
					else if (projectile.forceIncreaseType == ProjectileMovementIncreaseType.OnX)
					{
						// Only the x component is rescaled, using the interpolated magnitude, and
						// y keeps the base value; a magnitude of 10, a max of 20 and a charge of
						// 0.25 give 12.5 times the normalized x.
						float num = magnitude + (float)Math.Abs(magnitude - projectile.maxMovementForce.magnitude) * _chargePercent;
						vector = new Vector2(projectile.baseMovementForce.direction.normalized.x * num, vector.y);
					}
					else if (projectile.forceIncreaseType == ProjectileMovementIncreaseType.OnY)
					{
						float num2 = magnitude + (float)Math.Abs(magnitude - projectile.maxMovementForce.magnitude) * _chargePercent;
						vector = new Vector2(vector.x, projectile.baseMovementForce.direction.normalized.y * num2);
					}
				}
			}
		}
		// With controller aiming, the force comes from the base movement force, and the charged
		// vector computed above is not used in this branch.
		if (projectile.flyInControllerDirection)
		{
			_movementForce = owner.Controller.ForceByControllerDirection(projectile.baseMovementForce, null, null);
		}
		else
		{
			// The x component is mirrored by the owner's facing sign.
			_movementForce = new Vector3(vector.x * owner.DirectionSign, vector.y, 0f);
		}
		initialMovementForce = _movementForce;
		Vector3 castingOffSet = projectile.castingOffSet;
		// A positive x gives +1 and a negative x gives -1; a purely vertical shot takes the
		// owner's facing sign.
		_movementDirection = ((_movementForce.x > 0f) ? 1 : ((_movementForce.x == 0f) ? ((int)owner.DirectionSign) : (-1)));
		castingOffSet.x *= _movementDirection;
		_transform.position = position + castingOffSet;
		// Both positions start equal, so the first interpolation does not slide from a stale
		// point.
		_currentPosition = (_desiredPosition = _transform.position);
		SetUpParticle(mainProjectileFX);
		if ((bool)mainProjectileExtraFX)
		{
			SetUpParticle(mainProjectileExtraFX);
		}
		_startSoundInstance = Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, startSound, (AudioMixerGroup)null);
		SetupHurtBoxes();
		SetupHitBox();
		// For singletons that return to the pool only when their duration ends, the owner is told
		// now with baseDuration; other timed singletons are removed with zero delay inside
		// DeactivateProjectileDelayed.
		if (_projectile.isSingleton && _projectile.lifeTimeType != ProjectileLifeTime.ControlledByCollision && _projectile.singletonReturnToPoolOnlyOnDurationEnd)
		{
			_owner.RemoveProjectileSingleton(_projectile.singletonID, _projectile.baseDuration);
		}
		GameplayController.Instance.AddProjectile(this);
	}

	/// <summary>
	/// Builds fresh hurt-box instances from the config on each setup, so state from a previous life
	/// is not carried over.
	/// </summary>
	private void SetupHurtBoxes()
	{
		_hurtBoxes = new HurtBoxInstance[_projectile.hurtBoxes.Length];
		int i = 0;
		for (int num = _projectile.hurtBoxes.Length; i < num; i++)
		{
			_hurtBoxes[i] = new HurtBoxInstance(_projectile.hurtBoxes[i]);
		}
		// A splash copy is prepared only when the config has exactly one circle hurt box and both
		// a positive splash radius and a positive splash duration; its instance is created only
		// during deactivation.
		if (_projectile.splashRadius > 0f && _projectile.splashDuration > 0f && _projectile.hurtBoxes.Length == 1)
		{
			HurtBox hurtBox = _projectile.hurtBoxes[0];
			if (hurtBox.shape == HitBoxShape.circle)
			{
				_splashHurtBox = new HurtBox(hurtBox);
				_splashHurtBox.radius = _projectile.splashRadius;
			}
		}
		// Mathf.Sign returns 1 for 0, so when _movementDirection is still 0, as in
		// InitializePreview, the offsets are not mirrored.
		UpdateHurtboxPosition();
	}

	private void ResetFlags()
	{
		projectileDeactivated = false;
		_isCollidingBelow = false;
		_currentFrame = -1;
		_deactivateCoroutine = null;
		_hurtBoxesActive = false;
		CanReturnToPool = false;
		_impactFrameCounter = 0;
		_impactCounter = 0f;
		_platformSet = false;
		_platformBelow = null;
		_hitBoxDrawersInitialized = false;
		_splashHurtBox = null;
		_splashHurtBoxInstance = null;
	}

	/// <summary>
	/// Prepares hurt boxes and the hit box from a config without going through Spawn, with the hurt
	/// boxes marked active so that DrawHurtboxGizmos shows them.
	/// </summary>
	public void InitializePreview(Projectile projectile)
	{
		_projectile = projectile;
		_hurtBoxesActive = true;
		SetupHurtBoxes();
		SetupHitBox();
	}

	/// <summary>
	/// The hit box copies the shape and radius of the first hurt box and follows this transform at
	/// that hurt box's local offset; with no hurt boxes, _hitBox is left as it was.
	/// </summary>
	private void SetupHitBox()
	{
		if (_hurtBoxes.Length > 0)
		{
			HurtBoxInstance hurtBoxInstance = _hurtBoxes[0];
			if (_hitBox == null)
			{
				_hitBox = new HitBox();
			}
			_hitBox.shape = hurtBoxInstance.HurtBox.shape;
			_hitBox.position = base.transform;
			_hitBox.localPosition = base.transform.InverseTransformPoint(hurtBoxInstance.Position);
			_hitBox.radius = hurtBoxInstance.HurtBox.radius;
		}
	}

	/// <summary>
	/// Resets the particle to the local origin, mirrors its configured offset on x for left-moving
	/// projectiles, and turns it to face left.
	/// </summary>
	protected virtual void SetUpParticle(FxActivator particle)
	{
		bool flag = _movementDirection < 0;
		particle.transform.localPosition = Vector3.zero;
		if (particle.useOffset)
		{
			Vector3 vector = particle.offset;
			if (flag)
			{
				vector = vector.SetX(vector.x * -1f);
			}
			particle.transform.localPosition = base.transform.InverseTransformPoint(base.transform.position + vector);
		}
		if (flag)
		{
			particle.Turn(-1);
		}
	}

	public virtual void Reflected(ProjectileController newProjectile)
	{
		if (OnProjectileReflected != null)
		{
			OnProjectileReflected(this, newProjectile);
		}
		DeactivateProjectile(true);
	}

	/// <summary>
	/// Only the first call starts the coroutine, and later calls do nothing until it ends; forceNow
	/// skips the impactDuration wait, and a capture passes returnToPool as false so that
	/// CapturedFinished does the return.
	/// </summary>
	public virtual void DeactivateProjectile(bool forceNow = false, bool captured = false)
	{
		if (_deactivateCoroutine == null)
		{
			_deactivateCoroutine = GameplayController.Instance.StartGameplayCoroutine(DeactivateProjectileDelayed(forceNow ? 0f : _projectile.impactDuration, !captured));
		}
	}

	protected void RemoveSingleton()
	{
		_owner.RemoveProjectileSingleton(_projectile, 0f);
	}

	protected virtual IEnumerator DeactivateProjectileDelayed(float gameTimeSeconds, bool returnToPool = true)
	{
		// The flag is set before anything else, so collision tests and DoUpdate treat the
		// projectile as dead from this point.
		SetProjectileDeactivated();
		// Freezes interpolation at the committed position.
		_desiredPosition = _currentPosition;
		if (_projectile.isSingleton && _projectile.lifeTimeType != ProjectileLifeTime.ControlledByCollision && !_projectile.singletonReturnToPoolOnlyOnDurationEnd)
		{
			_owner.RemoveProjectileSingleton(_projectile.singletonID, 0f);
		}
		if ((bool)_startSoundInstance && _startSoundInstance.gameObject.activeSelf)
		{
			_startSoundInstance.Deactivate();
		}
		if (mainProjectileFX.gameObject.activeSelf)
		{
			mainProjectileFX.StopEmission(false, true);
		}
		if ((bool)mainProjectileExtraFX && mainProjectileExtraFX.gameObject.activeSelf)
		{
			mainProjectileExtraFX.StopEmission(false, true);
		}
		TriggerProjectileDeactivated();
		DestroyHitBoxDrawers();
		// Forced deactivations wait zero seconds, so they never splash; otherwise the splash lasts
		// for part of the wait, for example an impactDuration of 0.5 with a splashDuration of 0.2
		// waits 0.2 with the splash and then 0.3 without it.
		if (gameTimeSeconds > 0f && _splashHurtBox != null)
		{
			_splashHurtBoxInstance = new HurtBoxInstance(_splashHurtBox);
			_splashHurtBoxInstance.Position = _hurtBoxes[0].Position;
			float waitForSplash = Mathf.Min(_projectile.splashDuration, gameTimeSeconds);
			gameTimeSeconds -= waitForSplash;
			yield return new WaitForGameTime(waitForSplash);
		}
		DestroyHurtBoxDrawers();
		_splashHurtBoxInstance = null;
		if (gameTimeSeconds > 0f)
		{
			yield return new WaitForGameTime(gameTimeSeconds);
		}
		if (returnToPool)
		{
			ShouldReturnToPool();
		}
		// Cleared last so that a later DeactivateProjectile call can start a new coroutine.
		_deactivateCoroutine = null;
	}

	protected virtual void SetProjectileDeactivated()
	{
		projectileDeactivated = true;
	}

	protected void TriggerProjectileDeactivated()
	{
		OnProjectileDeactivate.InvokeSafe(this);
	}

	/// <summary>
	/// Only unregisters from a platform, hides the object and sets CanReturnToPool; handing it back
	/// to ObjectPool is done by ReturnProjectileToPool.
	/// </summary>
	protected void ShouldReturnToPool()
	{
		if (registeredMovingPlatform != null)
		{
			registeredMovingPlatform.RemoveObject(this);
			registeredMovingPlatform = null;
		}
		base.gameObject.SetActive(false);
		CanReturnToPool = true;
	}

	/// <summary>
	/// Commits the target from the last input frame and realigns the hurt boxes; without this,
	/// UpdatePosition would keep integrating from the old point.
	/// </summary>
	public void CorrectPositionForInputFrame()
	{
		_transform.position = (_currentPosition = _desiredPosition);
		UpdateHurtboxPosition();
	}

	public virtual void DoUpdate(bool isInputFrame)
	{
		if (isInputFrame)
		{
			if (projectileDeactivated)
			{
				_hurtBoxesActive = false;
				// After deactivation the warp hole keeps counting frames, and a sticky projectile
				// resting on ground still rides its platform.
				WarpHoleLogic();
				if (_projectile.sticky && _isCollidingBelow)
				{
					AddMovingPlatformDisplacement();
				}
			}
			else
			{
				// Reads the _isCollidingBelow set by the previous frame's DownCollisions, so a
				// landing ends the projectile one input frame later.
				HandleGroundCollision();
				_currentFrame++;
				// With activateColliderFrame 3 and deactivateColliderFrame 10, the hurt boxes are
				// live on frames 3 to 9; a negative deactivate frame means the window never
				// closes.
				_hurtBoxesActive = _currentFrame >= _projectile.activateColliderFrame && (_projectile.deactivateColliderFrame < 0 || _currentFrame < _projectile.deactivateColliderFrame);
				if (!_projectile.sticky || !_isCollidingBelow)
				{
					UpdatePosition();
				}
				else
				{
					AddMovingPlatformDisplacement();
				}
				UpdateProjectileLife();
			}
		}
		else
		{
			_transform.position = GameplayController.Instance.SmoothPosition(_currentPosition, _desiredPosition);
		}
	}

	/// <summary>
	/// Setting all three positions together prevents the interpolation from sliding toward the new
	/// point.
	/// </summary>
	public void SetPosition(Vector3 newPos)
	{
		_transform.position = (_desiredPosition = (_currentPosition = newPos));
	}

	protected void AddMovingPlatformDisplacement()
	{
		_desiredPosition = _currentPosition + _movingPlatformDisplacement;
		_movingPlatformDisplacement = Vector2.zero;
	}

	/// <summary>
	/// Damages only the first living environment receiver whose colliders include the ground
	/// collider that was hit, using a full distance percent and the projectile's own hit values.
	/// </summary>
	protected void ExplodeWithDamage()
	{
		for (int num = GameplayController.Instance.EnvDamageReceivers.Count - 1; num >= 0; num--)
		{
			EnvironmentDamageReceiver environmentDamageReceiver = GameplayController.Instance.EnvDamageReceivers[num];
			if (!environmentDamageReceiver.IsAlive())
			{
				continue;
			}
			bool flag = false;
			int i = 0;
			for (int num2 = environmentDamageReceiver.hitBoxColliders.Length; i < num2; i++)
			{
				if (environmentDamageReceiver.hitBoxColliders[i] == _groundHit.collider)
				{
					flag = true;
					break;
				}
			}
			if (flag)
			{
				ProjectileCollisionInfo projectileCollisionInfo = new ProjectileCollisionInfo
				{
					position = _groundHit.point,
					hurtBoxPosition = _currentPosition,
					hitBoxPosition = _currentPosition,
					splashHit = false,
					distancePercent = 1f
				};
				Hit hit = new Hit();
				hit.baseDamage = GetHitDamage();
				hit.hitTypeDetail = _projectile.hitTypeDetail;
				hit.electricEffectLength = _projectile.electrocuteLength;
				hit.poisonDPS = _projectile.poisonDPS;
				hit.poisonLength = _projectile.poisonLength;
				hit.knockbackForce = _projectile.puchForce;
				hit.knockbackGrowth = _projectile.knockBackForceGrowth;
				hit.knockBackDetorationPercent = projectileCollisionInfo.distancePercent;
				hit.overrideHitEffects = true;
				hit.hitEffects = new HitTypeOptions
				{
					particleInfo = new ParticleInfo(),
					hitSound = hitConfirmSound
				};
				environmentDamageReceiver.GetHit(hit, projectileCollisionInfo, Owner);
				break;
			}
		}
	}

	/// <summary>
	/// ProjectileImpact with a null target already starts deactivation, so the DeactivateProjectile
	/// call after it is ignored by the coroutine guard.
	/// </summary>
	protected virtual void HandleGroundCollision()
	{
		if (_isCollidingBelow)
		{
			ProjectileImpact(null, null);
			DeactivateProjectile();
			if ((bool)_groundHit.collider)
			{
				ExplodeWithDamage();
			}
		}
	}

	public void SetMovingPlatformDisplacement(Vector3 displacement)
	{
		_movingPlatformDisplacement = displacement;
	}

	/// <summary>
	/// Friction is applied, then gravity, then the force is scaled by InputDeltaTime; a force of
	/// (6,-3) at 1/60 s moves (0.1,-0.05), and the ground check runs only for downward movement.
	/// </summary>
	protected virtual void UpdatePosition()
	{
		if (!_projectile.ignoreFriction)
		{
			ApplyFriction(ref _movementForce);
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
		_desiredPosition = _currentPosition + velocity;
	}

	/// <summary>
	/// Publishes a warp hole half a unit below the projectile on each deactivated input frame after
	/// it lands; for the first warpHoleDurationFrames the forces are full strength, and after that
	/// they scale through the fade-out.
	/// </summary>
	protected void WarpHoleLogic()
	{
		_impactFrameCounter++;
		if (_isCollidingBelow && _projectile.isWarpHoleOnPlatformCollision)
		{
			if (_impactFrameCounter <= _projectile.warpHoleDurationFrames)
			{
				ProjectileWarpHoleInfo projectileWarpHoleInfo = new ProjectileWarpHoleInfo();
				projectileWarpHoleInfo.position = new Vector3(_currentPosition.x, _currentPosition.y - 0.5f, _currentPosition.z);
				projectileWarpHoleInfo.ownerCharacter = _owner;
				projectileWarpHoleInfo.minForceX = _projectile.warpHoleMinForceX;
				projectileWarpHoleInfo.maxForceX = _projectile.warpHoleMaxForceX;
				projectileWarpHoleInfo.minForceY = _projectile.warpHoleMinForceY;
				projectileWarpHoleInfo.maxForceY = _projectile.warpHoleMaxForceY;
				projectileWarpHoleInfo.radius = _projectile.warpHoleRadius;
				GameplayController.Instance.AddWarpHoleInfo(projectileWarpHoleInfo);
			}
			else if (_impactFrameCounter <= _projectile.warpHoleDurationFrames + _projectile.warpHoleFadeOutFrames)
			{
				// The frame difference is divided as a float, so this ratio scales over the
				// fade-out and reaches 1 on its last frame. With 10 fade frames, frame 15 of a
				// 10-frame hole gives 5 / 10 = 0.5. A fade-out of 0 frames never reaches this branch
				// because the else-if range is empty.
				float num = (float)(_impactFrameCounter - _projectile.warpHoleDurationFrames) / _projectile.warpHoleFadeOutFrames;
				if (num < 0f)
				{
					num = 0f;
				}
				if (num > 1f)
				{
					num = 1f;
				}
				ProjectileWarpHoleInfo projectileWarpHoleInfo2 = new ProjectileWarpHoleInfo();
				projectileWarpHoleInfo2.position = new Vector3(_currentPosition.x, _currentPosition.y - 0.5f, _currentPosition.z);
				projectileWarpHoleInfo2.ownerCharacter = _owner;
				projectileWarpHoleInfo2.minForceX = _projectile.warpHoleMinForceX * num;
				projectileWarpHoleInfo2.maxForceX = _projectile.warpHoleMaxForceX * num;
				projectileWarpHoleInfo2.minForceY = _projectile.warpHoleMinForceY * num;
				projectileWarpHoleInfo2.maxForceY = _projectile.warpHoleMaxForceY * num;
				projectileWarpHoleInfo2.radius = _projectile.warpHoleRadius;
				GameplayController.Instance.AddWarpHoleInfo(projectileWarpHoleInfo2);
			}
		}
	}

	/// <summary>
	/// With impactOnLifeFinish, expiry also plays the environment impact effects before
	/// deactivating.
	/// </summary>
	protected virtual void UpdateProjectileLife()
	{
		_lifeTimer -= GameplayController.InputDeltaTime;
		if (_lifeTimer <= 0f)
		{
			if (_projectile.impactOnLifeFinish)
			{
				ProjectileImpact(null, null);
			}
			DeactivateProjectile();
		}
	}

	/// <summary>
	/// The hurt-box x offsets are mirrored by the direction, and the splash instance, when present,
	/// follows the first hurt box.
	/// </summary>
	public virtual void UpdateHurtboxPosition()
	{
		Vector3 currentPosition = CurrentPosition;
		for (int i = 0; i < _hurtBoxes.Length; i++)
		{
			HurtBoxInstance hurtBoxInstance = _hurtBoxes[i];
			hurtBoxInstance.Position = currentPosition + new Vector3(hurtBoxInstance.HurtBox.offSet.x * Mathf.Sign(_movementDirection), hurtBoxInstance.HurtBox.offSet.y, 0f);
		}
		if (_splashHurtBoxInstance != null)
		{
			_splashHurtBoxInstance.Position = _hurtBoxes[0].Position;
		}
	}

	/// <summary>
	/// An empty virtual hook for subclasses.
	/// </summary>
	public virtual void ProjectileImpactBeforeHit(object impactWith, bool freezed)
	{
	}

	/// <summary>
	/// Falls back from capturedFX to destroyedByCharacterFX, then hitEnvironmentFX, then the first
	/// hit-confirm effect, and returns null when none is set.
	/// </summary>
	private FxActivator GetCapturedEffect()
	{
		FxActivator fxActivator = capturedFX;
		if (!fxActivator)
		{
			fxActivator = destroyedByCharacterFX;
		}
		if (!fxActivator)
		{
			fxActivator = hitEnvironmentFX;
		}
		if (!fxActivator && hitConfirmFX.Length > 0)
		{
			fxActivator = hitConfirmFX[0];
		}
		return fxActivator;
	}

	/// <summary>
	/// Plays the capture effect, then deactivates at once without returning to the pool;
	/// CapturedFinished later hides the effect and does the return.
	/// </summary>
	public void CapturedStarted()
	{
		FxActivator capturedEffect = GetCapturedEffect();
		capturedEffect.Activate();
		SetUpParticle(capturedEffect);
		DeactivateProjectile(true, true);
	}

	public virtual void CapturedFinished()
	{
		FxActivator capturedEffect = GetCapturedEffect();
		capturedEffect.Deactivate(false);
		ShouldReturnToPool();
	}

	/// <summary>
	/// A null impactWith means an environment hit. Returns true when deactivation was requested,
	/// which happens for any environment hit or when the hit count equals totalHits; with totalHits
	/// of 3 the third target hit ends the projectile, and with 0 only a null impact does. A
	/// FalloutTrigger forces an immediate deactivation.
	/// </summary>
	public virtual bool ProjectileImpact(object impactWith, MoveCollisionInfo collisionInfo, bool destroyedByCharacterHit = false)
	{
		SaveImpact(impactWith);
		if (!GameplayController.IsSkippingReplay && _deactivateCoroutine == null)
		{
			SpawnHitFx(impactWith == null, collisionInfo, -1f, destroyedByCharacterHit);
		}
		if (impactWith == null || _impactCounter == _projectile.totalHits)
		{
			DeactivateProjectile(impactWith is FalloutTrigger);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Non-null targets count toward totalHits and have their latest hit frame stamped, and a
	/// repeated target overwrites its earlier frame.
	/// </summary>
	protected void SaveImpact(object impactWith)
	{
		if (impactWith != null)
		{
			_impactCounter += 1f;
			if (_objectsHit.ContainsKey(impactWith))
			{
				_objectsHit[impactWith] = GameplayController.Instance.GameplayFrame;
			}
			else
			{
				_objectsHit.Add(impactWith, GameplayController.Instance.GameplayFrame);
			}
		}
	}

	/// <summary>
	/// Plays hitEnvironmentSound, and only when destroyedByCharacterFX is assigned.
	/// </summary>
	protected void SpawnHitByCharacterFX(MoveCollisionInfo collisionInfo)
	{
		if ((bool)destroyedByCharacterFX)
		{
			destroyedByCharacterFX.Activate();
			if (collisionInfo != null)
			{
				destroyedByCharacterFX.transform.position = collisionInfo.position;
			}
			else
			{
				SetUpParticle(destroyedByCharacterFX);
			}
			Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, hitEnvironmentSound, (AudioMixerGroup)null);
		}
	}

	/// <summary>
	/// A destroyed-by-character hit takes priority over the environment and character branches only
	/// when its effect is assigned.
	/// </summary>
	protected virtual void SpawnHitFx(bool environmentHit, MoveCollisionInfo collisionInfo, float soundPitch = -1f, bool destroyedByCharacterHit = false)
	{
		if (destroyedByCharacterHit && destroyedByCharacterFX != null)
		{
			SpawnHitByCharacterFX(collisionInfo);
		}
		else if (environmentHit)
		{
			SpawnHitEnviromentFX(collisionInfo, soundPitch);
		}
		else
		{
			SpawnHitCharacterFX(collisionInfo);
		}
	}

	/// <summary>
	/// hitSound is played once for each hit-confirm effect, so an empty array plays no sound.
	/// </summary>
	protected virtual void SpawnHitCharacterFX(MoveCollisionInfo collisionInfo)
	{
		for (int i = 0; i < hitConfirmFX.Length; i++)
		{
			FxActivator fxActivator = hitConfirmFX[i];
			fxActivator.Activate();
			if (collisionInfo != null)
			{
				fxActivator.transform.position = collisionInfo.position;
			}
			else
			{
				SetUpParticle(fxActivator);
			}
			Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, hitSound, (AudioMixerGroup)null);
		}
	}

	/// <summary>
	/// A pitch of -1 keeps the configured range; any other value is written into
	/// hitEnvironmentSound's min and max fields and stays there for later plays.
	/// </summary>
	protected virtual void SpawnHitEnviromentFX(MoveCollisionInfo collisionInfo, float soundPitch)
	{
		if ((bool)hitEnvironmentFX)
		{
			hitEnvironmentFX.Activate();
			if (collisionInfo != null)
			{
				hitEnvironmentFX.transform.position = collisionInfo.position;
			}
			else
			{
				SetUpParticle(hitEnvironmentFX);
			}
		}
		if (hitEnvironmentSound != null)
		{
			if (soundPitch != -1f)
			{
				hitEnvironmentSound.minPitch = soundPitch;
				hitEnvironmentSound.maxPitch = soundPitch;
			}
			Singleton<AudioManager>.Instance.PlayCharacterSound(base.transform, hitEnvironmentSound, (AudioMixerGroup)null);
		}
	}

	/// <summary>
	/// Casts 30 units down from half a unit above the next horizontal step onto the ground and
	/// platform layers. The first platform found is remembered; a different platform later, or no
	/// hit at all, triggers an environment impact.
	/// </summary>
	protected virtual void PlatformEdgeCollisionCheck(ref Vector3 velocity)
	{
		float rayMaxDist = 30f;
		Vector3 position = new Vector3(_currentPosition.x, _currentPosition.y + 0.5f) + _transform.forward * velocity.x;
		RaycastHit hitInfo;
		LayerMask layerMask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask | GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask | GameplayController.GAMEPLAY_CONFIG.trueOneWayPlatformMask | GameplayController.GAMEPLAY_CONFIG.threeWayPlatformMask;
		if (NordevexTools.Raycast(position, Vector2.down, rayMaxDist, layerMask, out hitInfo, Color.cyan))
		{
			Transform transform = hitInfo.transform;
			int layer = transform.gameObject.layer;
			if (_platformSet)
			{
				if (_platformBelow != transform)
				{
					ProjectileImpact(null, null);
				}
			}
			else
			{
				_platformBelow = transform;
				_platformSet = true;
			}
			return;
		}
		ProjectileImpact(null, null);
	}

	/// <summary>
	/// The ray length is the fall distance plus the first hurt box's radius, so a fall of 0.3 with
	/// a radius of 0.25 casts 0.55; it starts from the hurt box, or from CurrentPosition when there
	/// are no hurt boxes.
	/// </summary>
	protected void DownCollisions(ref Vector3 displacement)
	{
		HurtBoxInstance hurtBoxInstance = null;
		if (_hurtBoxes.Length > 0)
		{
			hurtBoxInstance = _hurtBoxes[0];
		}
		float num = Mathf.Abs(displacement.y);
		float num2 = 0f;
		if (hurtBoxInstance != null)
		{
			num2 = hurtBoxInstance.HurtBox.radius;
		}
		num += num2;
		Vector3 rayOrigen = ((hurtBoxInstance != null) ? hurtBoxInstance.Position : CurrentPosition) + Vector3.right * displacement.x;
		LayerMask groundLayerMask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;
		if (NordevexTools.Raycast(rayOrigen, Vector2.down, num, groundLayerMask, out _groundHit, Color.blue))
		{
			OnCollisionBelow(ref displacement, num2);
		}
		else
		{
			OnNotCollidingBelow();
		}
	}

	protected virtual void OnNotCollidingBelow()
	{
	}

	/// <summary>
	/// The fall is replaced by the distance to ground less 0.5, so a hit at 0.8 moves 0.3 down;
	/// horizontal motion stops, and the projectile registers with a MovingPlatform only on its
	/// first contact.
	/// </summary>
	protected virtual void OnCollisionBelow(ref Vector3 displacement, float colliderRadius)
	{
		displacement.y = (0f - Mathf.Abs(_groundHit.distance - 0.5f));
		if (Mathf.Abs(displacement.y) < 0.0001f)
		{
			displacement.y = 0f;
		}
		if (!_isCollidingBelow)
		{
			MovingPlatform component = _groundHit.collider.GetComponent<MovingPlatform>();
			if (component != null)
			{
				registeredMovingPlatform = component;
				component.RegisterObject(this);
			}
		}
		displacement.x = 0f;
		_isCollidingBelow = true;
	}

	/// <summary>
	/// Only x and z are slowed, so gravity on y is never reduced by friction.
	/// </summary>
	protected void ApplyFriction(ref Vector3 velocity)
	{
		if (velocity.x != 0f)
		{
			ApplyFriction(ref velocity.x);
		}
		if (velocity.z != 0f)
		{
			ApplyFriction(ref velocity.z);
		}
	}

	/// <summary>
	/// Reduces the magnitude by friction times InputDeltaTime and keeps the sign; 5 with a friction
	/// of 60 at 1/60 s becomes 4, and it never crosses zero.
	/// </summary>
	private void ApplyFriction(ref float force)
	{
		float num = Mathf.Abs(force);
		num -= GameplayController.InputDeltaTime * _projectile.friction;
		if (num < 0f)
		{
			num = 0f;
		}
		force = ((force < 0f) ? (0f - num) : num);
	}

	/// <summary>
	/// Collision-lifetime singletons release their owner slot here, because
	/// DeactivateProjectileDelayed skips them; then every effect still active is deactivated before
	/// the object goes back to ObjectPool.
	/// </summary>
	public void ReturnProjectileToPool()
	{
		if (_projectile.lifeTimeType == ProjectileLifeTime.ControlledByCollision)
		{
			RemoveSingleton();
		}
		this.OnProjectileDeactivate = null;
		base.gameObject.SetActive(false);
		if (mainProjectileFX.gameObject.activeSelf)
		{
			mainProjectileFX.Deactivate(false);
		}
		if ((bool)mainProjectileExtraFX && mainProjectileExtraFX.gameObject.activeSelf)
		{
			mainProjectileExtraFX.Deactivate(false);
		}
		if ((bool)hitEnvironmentFX && hitEnvironmentFX.gameObject.activeSelf)
		{
			hitEnvironmentFX.Deactivate(false);
		}
		if ((bool)destroyedByCharacterFX && destroyedByCharacterFX.gameObject.activeSelf)
		{
			destroyedByCharacterFX.Deactivate(false);
		}
		for (int i = 0; i < hitConfirmFX.Length; i++)
		{
			FxActivator fxActivator = hitConfirmFX[i];
			if (fxActivator.gameObject.activeSelf)
			{
				fxActivator.Deactivate(false);
			}
		}
		ObjectPool.ReturnObject(base.gameObject);
	}

	/// <summary>
	/// A circle test on squared distance: radii of 0.5 and 0.3 hit when the squared distance is
	/// 0.64 or less. Both projectiles then receive an impact, but only this side's rehit rule is
	/// checked.
	/// </summary>
	internal void CheckProjectileCollision(ProjectileController projectileController)
	{
		if (!projectileDeactivated && _hitBox != null && projectileController.HitBox != null && ObjectRehitOk(projectileController))
		{
			float value = Vector3.SqrMagnitude(_currentPosition - projectileController.CurrentPosition);
			if (value <= Mathf.Pow(_hitBox.radius + projectileController.HitBox.radius, 2f))
			{
				ProjectileImpact(projectileController, null);
				projectileController.ProjectileImpact(this, null);
			}
		}
	}

	public virtual ProjectileCollisionInfo TestCollision(EnvironmentDamageReceiver envDamageReceiver)
	{
		if (projectileDeactivated || !ObjectRehitOk(envDamageReceiver))
		{
			return null;
		}
		return TestCollisionInternal(envDamageReceiver.hitboxes, _hurtBoxes, HitConfirmType.Hit);
	}

	public virtual ProjectileCollisionInfo TestCollision(BrawlerCharacter opponent)
	{
		// The opponent's Controller, not the character, is the key used for rehit tracking.
		if (projectileDeactivated || !ObjectRehitOk(opponent.Controller))
		{
			return null;
		}
		return TestCollisionInternal(opponent.HitBoxesScript.hitBoxes, _hurtBoxes, HitConfirmType.Hit);
	}

	/// <summary>
	/// With a last hit at frame 100 and a rehitRate of 20, the same object can be hit again from
	/// frame 120; a rehitRate of zero or less allows only one hit.
	/// </summary>
	protected bool ObjectRehitOk(object o)
	{
		if (_objectsHit.ContainsKey(o))
		{
			if (_projectile.rehitRate > 0)
			{
				return _objectsHit[o] + _projectile.rehitRate <= GameplayController.Instance.GameplayFrame;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// The main hurt boxes are tested first; the splash is tested only on a miss, and a splash hit
	/// reports half the distance percent.
	/// </summary>
	private ProjectileCollisionInfo TestCollisionInternal(HitBox[] hitboxes, HurtBoxInstance[] hurtboxes, HitConfirmType confirmType)
	{
		if (projectileDeactivated)
		{
			return null;
		}
		if (!_hurtBoxesActive)
		{
			return null;
		}
		MoveCollisionInfo moveCollisionInfo = null;
		if (!projectileDeactivated)
		{
			moveCollisionInfo = HitBoxesScript.TestCollision(hitboxes, hurtboxes.ToList(), HitConfirmType.Hit);
		}
		float distancePercent = 1f;
		bool splashHit = false;
		if (moveCollisionInfo == null && _splashHurtBoxInstance != null)
		{
			moveCollisionInfo = HitBoxesScript.TestCollision(hitboxes, new List<HurtBoxInstance> { _splashHurtBoxInstance }, HitConfirmType.Hit);
			if (moveCollisionInfo != null)
			{
				splashHit = true;
				distancePercent = 0.5f;
			}
		}
		if (moveCollisionInfo != null)
		{
			return new ProjectileCollisionInfo
			{
				hitBoxHidden = moveCollisionInfo.hitBoxHidden,
				position = moveCollisionInfo.position,
				hurtBoxPosition = moveCollisionInfo.hurtBoxPosition,
				splashHit = splashHit,
				distancePercent = distancePercent
			};
		}
		return null;
	}

	/// <summary>
	/// With useCharge, damage is interpolated by charge, so 10 to 30 at a charge of 0.5 gives 20.
	/// </summary>
	internal float GetHitDamage()
	{
		if (_projectile.puchForce.useCharge)
		{
			return _projectile.damageOnHit + (_projectile.maxDamageOnHit - _projectile.damageOnHit) * _chargePercent;
		}
		return _projectile.damageOnHit;
	}

	/// <summary>
	/// Returns +1 when the victim is at or to the right of the owner, and -1 otherwise.
	/// </summary>
	public virtual float GetHitForceSign(BrawlerCharacter victim)
	{
		return (!(victim.Movement.CurrentPosition.x >= Owner.Movement.CurrentPosition.x)) ? (-1) : 1;
	}

	protected virtual void OnDrawGizmos()
	{
		if (_projectile != null)
		{
			if (ProjectileActive)
			{
				if (_projectile.hittable && _hitBox != null && _hitBox.shape == HitBoxShape.circle)
				{
					Gizmos.color = Color.yellow;
					Gizmos.DrawWireSphere(_hitBox.GetPosition(), _hitBox.radius);
				}
				DrawHurtboxGizmos();
			}
			if (_splashHurtBoxInstance != null)
			{
				Gizmos.color = Color.cyan;
				Gizmos.DrawWireSphere(_splashHurtBoxInstance.Position, _splashHurtBox.radius);
			}
		}
	}

	protected virtual void DrawHurtboxGizmos()
	{
		if (_projectile.hurtBoxes.Length <= 0 || !_hurtBoxesActive)
		{
			return;
		}
		int i = 0;
		for (int num = _hurtBoxes.Length; i < num; i++)
		{
			HurtBoxInstance hurtBoxInstance = _hurtBoxes[i];
			Gizmos.color = Color.cyan;
			if (hurtBoxInstance.HurtBox.shape == HitBoxShape.circle)
			{
				Gizmos.DrawWireSphere(hurtBoxInstance.Position, hurtBoxInstance.HurtBox.radius);
			}
		}
	}

	/// <summary>
	/// Keeps only the debug drawers in step with the manager toggles: the hit-box drawer is created
	/// lazily while shown, and drawers are destroyed when their toggle is turned off.
	/// </summary>
	protected virtual void Update()
	{
		if (!ManagerBase<HitBoxDrawerManager>.Instance || !base.gameObject.activeSelf)
		{
			return;
		}
		if (ManagerBase<HitBoxDrawerManager>.Instance.ShowHitBoxes)
		{
			if (_projectile != null && ProjectileActive)
			{
				if (!_hitBoxDrawersInitialized)
				{
					InitializeHitBoxDrawers();
				}
				if (_projectile.hittable && _hitBox != null)
				{
					HitBoxesScript.UpdateHitBoxDrawer(_hitBox);
				}
			}
		}
		else
		{
			DestroyHitBoxDrawers();
		}
		if (ManagerBase<HitBoxDrawerManager>.Instance.ShowHurtBoxes)
		{
			// Hurt-box drawers are created once, after the hurt boxes first become active, and
			// they persist until destroyed.
			if (_hurtBoxesActive && _hurtBoxDrawers == null && _projectile.hurtBoxes.Length > 0)
			{
				_hurtBoxDrawers = new HitBoxDrawerHelper[_hurtBoxes.Length];
				int i = 0;
				for (int num = _hurtBoxes.Length; i < num; i++)
				{
					HitBoxDrawerHelper hitBoxDrawerHelper = ManagerBase<HitBoxDrawerManager>.Instance.InstantiateHitBoxDrawer(true);
					_hurtBoxDrawers[i] = hitBoxDrawerHelper;
				}
			}
			if (_splashHurtBoxInstance != null && _splashHurtBoxDrawer == null)
			{
				_splashHurtBoxDrawer = ManagerBase<HitBoxDrawerManager>.Instance.InstantiateHitBoxDrawer(true);
			}
			if (ProjectileActive && _hurtBoxDrawers != null)
			{
				int j = 0;
				for (int num2 = _hurtBoxDrawers.Length; j < num2; j++)
				{
					HitBoxesScript.UpdateHurtBoxDrawer(_hurtBoxes[j], _hurtBoxDrawers[j], _hurtBoxesActive);
				}
			}
			if ((bool)_splashHurtBoxDrawer)
			{
				HitBoxesScript.UpdateHurtBoxDrawer(_splashHurtBoxInstance, _splashHurtBoxDrawer, true);
			}
		}
		else
		{
			DestroyHurtBoxDrawers();
		}
	}

	/// <summary>
	/// Initializes the manager on demand before it creates the hit-box drawer.
	/// </summary>
	protected virtual void InitializeHitBoxDrawers()
	{
		if ((bool)ManagerBase<HitBoxDrawerManager>.Instance && ManagerBase<HitBoxDrawerManager>.Instance.ShowHitBoxes)
		{
			if (!ManagerBase<HitBoxDrawerManager>.Instance.Initialized)
			{
				ManagerBase<HitBoxDrawerManager>.Instance.DoInitialize();
			}
			if (_projectile.hittable && _hitBox != null)
			{
				_hitBox.Drawer = ManagerBase<HitBoxDrawerManager>.Instance.InstantiateHitBoxDrawer(false);
			}
			_hitBoxDrawersInitialized = true;
		}
	}

	protected virtual void DestroyHitBoxDrawers()
	{
		if (_hitBoxDrawersInitialized)
		{
			if (_projectile.hittable && _hitBox != null && (bool)_hitBox.Drawer)
			{
				UnityEngine.Object.Destroy(_hitBox.Drawer.gameObject);
			}
			_hitBoxDrawersInitialized = false;
		}
	}

	/// <summary>
	/// Also destroys the splash drawer, which is why deactivation calls this after the splash wait
	/// ends.
	/// </summary>
	protected virtual void DestroyHurtBoxDrawers()
	{
		if (_hurtBoxDrawers != null)
		{
			int i = 0;
			for (int num = _hurtBoxDrawers.Length; i < num; i++)
			{
				HitBoxDrawerHelper hitBoxDrawerHelper = _hurtBoxDrawers[i];
				if ((bool)hitBoxDrawerHelper)
				{
					UnityEngine.Object.Destroy(hitBoxDrawerHelper.gameObject);
				}
			}
			_hurtBoxDrawers = null;
		}
		if ((bool)_splashHurtBoxDrawer)
		{
			UnityEngine.Object.Destroy(_splashHurtBoxDrawer.gameObject);
			_splashHurtBoxDrawer = null;
		}
	}

	/// <summary>
	/// An empty virtual hook for subclasses to add their own prefabs to the pool cache.
	/// </summary>
	public virtual void AddPrefabsToObjectPool(List<ObjectPool.PrefabAndCount> cache)
	{
	}
}
