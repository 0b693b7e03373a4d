using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
/// <summary>
/// CharacterMovement
/// 
/// </summary>
public class CharacterMovement : MonoBehaviour
{
    #region Internal vars

    private const float LARGE_VALUE = 500000;
    /// <summary>
    /// Tolerance of 0.0001 units, used to snap tiny clipped displacements to zero and to check that
    /// the collider is centred on the pivot in X.
    /// </summary>
    private const float SMALL_VALUE = 0.0001f;

    #endregion

    #region Public vars
    /// <summary>
    /// When set, the downward casts drop the one-way platform layers from their mask so the
    /// character passes through them. ResetState clears it at the end of every processed input
    /// frame, so it must be set again for each frame it should apply.
    /// </summary>
    [HideInInspector]
    public bool ignoreOneWayPlatformThisFrame;
    /// <summary>
    /// Ignores the collision of one collider for one frame. Used on the grab move to ignore collision with the ground, since we want the player to be at the edge of the platform
    /// </summary>
    [HideInInspector]
    public Collider ignoreColliderCollisionThisFrame;
    /// <summary>
    /// Makes the downward passes skip snapping to the centre ground hit for one frame, so the
    /// character is not marked as colliding below by that ray; ResetState clears it.
    /// </summary>
    [HideInInspector]
    public bool ignoreDownCollisionThisFrame;
    public int offPlatformEdgeRaycastNeeded = 1;
    #endregion
    #region Protected vars
    /// <summary>
    /// True only on frames where WarpholeLogic found the character inside a warp hole's pull;
    /// FallThrowPlatform does nothing while it is set.
    /// </summary>
    bool _isInWarpHole = false;
    protected Transform _transform;
    /// <summary>
    /// Position the physics step starts from. The transform is interpolated away from it for
    /// rendering, but all movement maths reads this value.
    /// </summary>
    private Vector3 _currentPosition;

    /// <summary>
    /// Result of the last physics step: current position plus the resolved displacement, or a
    /// position written by SetDesiredPosition after the step.
    /// </summary>
    private Vector3 _desiredPosition;
    /// <summary>
    /// Position requested through SetDesiredPosition before the frame was processed. If it differs
    /// from the current position, the next DoInputUpdate teleports there instead of simulating.
    /// </summary>
    private Vector3 _customDesiredPosition;

    /// <summary>
    /// Counts bounces since the last ResetBounce; CheckBounce only increments it.
    /// </summary>
    int bounceCount = 0;
    /// <summary>
    /// Last frame physics data.
    /// </summary>

    #region HorizontalMovement
    private bool _frameUpdated;
    /// <summary>
    /// Horizontal speed requested for this frame. Carried momentum is added into it, pushing logic
    /// reads it, and ResetState copies it to the last-frame field and zeroes it.
    /// </summary>
    protected float _horizontalMovementInput;
    protected float _horizontalMovementInputLastFrame;
    #endregion

    /// <summary>
    /// Rebuilt from scratch every simulated frame, then overwritten with the resolved displacement
    /// divided by the input delta, so after the update it holds the velocity the character really
    /// moved with.
    /// </summary>
    protected Vector3 _velocity;

    protected Vector3 _velocityLastFrame;
    protected Vector3 _externalForceLastFrame;
    /// <summary>
    /// Persistent force that survives across frames (knockback, jump speed, accumulated gravity).
    /// Gravity and friction act on it every frame, and it only drops to zero through friction,
    /// surface contact or the Set and Reset methods.
    /// </summary>
    protected Vector3 _externalForce;
    /// <summary>
    /// One-frame extra velocity added straight into the displacement after every force and momentum
    /// step; cleared in ResetState.
    /// </summary>
    protected Vector3 _internalDisplacementForce;
    /// <summary>
    /// Platform movement for this frame, added after this character's own collisions by
    /// AddMovingPlatformDisplacement and zeroed there.
    /// </summary>
    protected Vector3 _movingPlatformDisplacement;
    /// <summary>
    /// One-frame hit force folded into _externalForce at the start of the update, so its effect
    /// persists through the external force even though this field is cleared in ResetState.
    /// </summary>
    protected Vector3 _hitSelfAppliedForce;
    /// <summary>
    /// One-frame velocity added after friction and momentum, so it is not damped. Player pushing
    /// writes into it, also on other characters, and ResetState clears it.
    /// </summary>
    protected Vector3 _constantSelfAppliedForce;
	/// <summary>
	/// Snapshots taken in ResetState for the debug accessors; CheckPlayerPlayerCollision also adds
	/// into the other character's constant-force snapshot.
	/// </summary>
	protected Vector3 _hitSelfAppliedForceLastFrame;
	protected Vector3 _constantSelfAppliedForceLastFrame;
	/// <summary>
	/// World-space movement for the current frame; the collision methods clip this vector in place,
	/// not the velocity.
	/// </summary>
	private Vector3 _displacement;
    protected float _fallSlowFactor;
    private Rect _rayBoundsRectangle;

    #region Ground

    /// <summary>
    /// Horizontal input as reported to other code; DoInputUpdate sets it to zero when the final X
    /// velocity was zero.
    /// </summary>
    protected float _horizontalMovement;

    #endregion

    /// <summary>
    /// Shared options object taken from the gameplay config; UpdateRaySpacing writes clamped ray
    /// counts back into it, so every character using the same options sees the change.
    /// </summary>
    protected PhysicsOptions _physicsOptions;

    #endregion

    #region Private
    private BrawlerCharacter _character;
    private float _horizontalRaySpacing;
    private float _verticalRaySpacing;
    /// <summary>
    /// History of horizontal velocities, holding at most six samples after each enqueue.
    /// GetMomentumX averages it and empties it at the same time.
    /// </summary>
    private Queue<float> momentumCacheX;
    /// <summary>
    /// Carried horizontal speed that keeps the character sliding after input stops. Friction decays
    /// it each frame, and it is clamped to the hero's sprint speed.
    /// </summary>
    private float _momentumValueX;
    /// <summary>
    /// Time to reach the apex of a full jump under weight-scaled gravity, computed once in
    /// CalculateJumpData.
    /// </summary>
    private float _baseAirTime;
    private float _smallBaseAirTime;
    private float _jumpArc;
    /// <summary>
    /// Y position at the last Jump call, used to add the climb to currentJumpHeight at the apex and
    /// on double jumps.
    /// </summary>
    private float _jumpStartHeight;
    /// <summary>
    /// Scales the averaged momentum on the ground (first) or in the air (second).
    /// FallOffPlatformEdge raises the ground value to 1.5 for a short window, and
    /// CheckResetMomentum restores it.
    /// </summary>
    private float momentumMultiplier;
    private float momentumMultiplierAir;
    private float currentJumpHeight;
    private float airRollSpeed;
    /// <summary>
    /// Normals of the wall and ground hit during this frame, cleared at the start of each simulated
    /// frame; CheckBounce reflects the external force off one of them.
    /// </summary>
    private Vector3? horizontalCollisionNormal;
    private Vector3? verticalCollisionNormal;
    /// <summary>
    /// Linear cache of JumpVariables matched by exact weight and force, seeded with the small and
    /// full jump in Initialize.
    /// </summary>
    private List<JumpVariables> _jumpVarCache;
    /// <summary>
    /// Warp hole influence for this frame only; ResetState sets it back to null, so the projectile
    /// has to supply it every frame it should act.
    /// </summary>
    private ProjectileWarpHoleInfo _projectileWarpHoleInfo;
    /// <summary>
    /// Clock, length and start force of the current eased arc segment; JumpEase only overrides
    /// plain gravity while the clock is below the length and the length is positive.
    /// </summary>
    private float _currentJumpTimer;
    private float _currentJumpDuration;
    private float _currentJumpForce;
    /// <summary>
    /// Flight time to the apex for the last hit force, compared with the air clock to stop launcher
    /// particles shortly before the apex.
    /// </summary>
    private float _reachApexAproxTime;
    /// <summary>
    /// Collider whose edge the character is standing on, recorded by the edge probes in
    /// DownCollisions and read by EdgeBalance to find the resting point.
    /// </summary>
    private Collider currentPlatformCollider;
    /// <summary>
    /// Countdown for the boosted momentum window started by FallOffPlatformEdge; any value at or
    /// below zero means no window is running.
    /// </summary>
    private float resetMomentumTimer = -1f;
	/// <summary>
	/// Animation root motion for this frame as a distance, not a speed. It is divided by the input
	/// delta when added to velocity, so multiplying back gives the same distance.
	/// </summary>
	private Vector3 _rootMotionDisplacement = Vector3.zero;
	private Vector3 _rootMotionDisplacementLastFrame = Vector3.zero;
	#endregion
	#region Serialized

	/// <summary>
	/// Serialized so the current collision state can be inspected in the editor; Initialize
	/// replaces it with a fresh instance.
	/// </summary>
	[SerializeField]
	protected CharacterMovementState _state;
    #endregion
    #region Accessors
    public CharacterMovementState State
    {
        get
        { return _state; }
    }

    public Vector3 Velocity
    {
        get
        { return _velocity; }
    }

    public PhysicsOptions PhysicsOptions
    {
        get
        {
            return _physicsOptions;
        }
    }
    public Vector3 CurrentPosition
    {
        //We dont lerp on movement calculations
        get { return _currentPosition; }
    }

    public Vector3 DesiredPosition
    {
        get { return _desiredPosition; }
    }

    /// <summary>
    /// Top of the character: the current Y plus the vertical span between the top and bottom ray
    /// origins.
    /// </summary>
    public float HeadHeight
    {
        get
        {
            return CurrentPosition.y + (State.RayTopLeft.y - State.RayBottomLeft.y);
        }
    }
    /// <summary>
    /// Fetched in Initialize. Its bounds define every ray origin and must be centred on the pivot
    /// in X, which DoInputUpdate checks each frame.
    /// </summary>
    public BoxCollider BoxCollider
    {
        get;
        private set;
    }

    /// <summary>
    /// Apex time of the full jump, computed at initialization; it does not change when weight or
    /// gravity change later.
    /// </summary>
    public float AirTime
    {
        get { return _baseAirTime; }
    }
    /// <summary>
    /// deals with the rounding of horizontal movement
    /// </summary>
    public float HorizontalMovement
    {
        // Rounded to three decimals, e.g. 2.34567 reads as 2.346, so float residue near zero reads
        // as no movement.
        get { return Mathf.Round(_horizontalMovement * 1000 ) / 1000; }
    }

    public Vector3 ExternalForces
    {
        get
        { return _externalForce; }
    }
	public Vector3 Displacement
	{
		get { return _displacement; }
	}
    /// <summary>
    /// Gameplay time of the last landing, written by AirMovementLogic on the first grounded frame.
    /// </summary>
    public float LastLandedAt
    {
        get;
        set;
    }

    public float LastDashAt
    {
        get;
        set;
    }
    public float LastLedgeGrabAt
    {
        get;
        set;
    }
    /// <summary>
    /// Counters for special moves used in the air; both go back to zero on landing through
    /// ResetAirSpecialMovesCount.
    /// </summary>
    public int AirSpecialMoveCount
    {
        get;
        set;
    }
    public int AirSecondarySpecialMoveCount
    {
        get;
        set;
    }

    #region DEBUG

   /// <summary>
   /// The DRAW and LastFrame accessors below expose snapshots taken in ResetState, so they show the
   /// previous processed frame rather than values being built now.
   /// </summary>
   public Vector3 ExternalForcesDRAW
    {
        get
        {
            return _externalForceLastFrame;
        }
    }

    public Vector3 VelocityLastFrame
    {
        get
        {
            return _velocityLastFrame;
        }
    }

    public Vector3 HitContantForceDRAW
    {
        get
        {
            return _constantSelfAppliedForceLastFrame;
        }
    }

    public Vector3 HitForceDRAW
    {
        get
        {
            return _hitSelfAppliedForceLastFrame;
        }
    }
	public Vector3 RootMotionDRAW
	{
		get
		{
			// Root motion is stored per frame, so dividing by the input delta shows it as a speed
			// comparable to the other force readouts.
			return _rootMotionDisplacementLastFrame / GameplayController.InputDeltaTime;
		}
	}
    public float GravityForceDRAW
    {
        get
        {
            return _externalForce.y;
        }
    }

    public float MovementMomentumDRAW
    {
        get
        {
            return _momentumValueX;
        }
    }

    public float HorizontalMovementInputDRAW
    {
        get
        { return _horizontalMovementInputLastFrame; }
    }

    public float VerticalMovementLastFrame
    {
        get
        { return _externalForceLastFrame.y; }
    }

    /// <summary>
    /// The speed you roll in mid air.
    /// </summary>
    public float AirRollSpeed
    {
        get
        {
            return airRollSpeed;
        }
        set
        {
            airRollSpeed = value;
        }
    }

    #endregion
    #endregion

    /// <summary>
    /// Editor-only trail: roughly every 1/60 s it records a point one unit above the transform and
    /// keeps at most 15 points. It drops the oldest point about once per second, or whenever the
    /// queue is full, and draws the points as a connected line with small spheres.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying && GameplayController.DEBUG != null && GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement && GameplayController.Instance)
        {
            debugAddTimer += Time.deltaTime;
            debugClearTimer += Time.deltaTime;
            if (debugClearTimer > DEBUG_CLEAR_TIMEOUT)
            {
                if (debugCharPosition.Count > 0)
                {
                    debugCharPosition.Dequeue();
                    debugClearTimer = 0;
                }
            }
            if (debugAddTimer > DEBUG_ADD_TIMEOUT)
            {
                if (debugCharPosition.Count < DEBUG_MAX_POINTS)
                {
                    debugCharPosition.Enqueue(_transform.position + Vector3.up);
                    debugAddTimer = 0;
                }
                else
                {
                    debugCharPosition.Dequeue();
                    debugClearTimer = 0;
                }
                debugAddTimer = 0;
            }

            Vector3[] debugCharPositionArr = debugCharPosition.ToArray();
            // Stops one short so each segment has an end point, which leaves the newest point
            // without a sphere.
            for (int i = 0; i < debugCharPositionArr.Length - 1; i++)
            {
                Gizmos.DrawLine(debugCharPositionArr[i], debugCharPositionArr[i + 1]);
                Gizmos.DrawWireSphere(debugCharPositionArr[i], 0.1f);
            }
        }
    }

    /// <summary>
    /// Must run before any update: it caches the config, collider and character physics, puts the
    /// current and desired positions on the transform, and precomputes air times and the two
    /// standard jump tables.
    /// </summary>
    public void Initialize(BrawlerCharacter character)
    {
        _physicsOptions = GameplayController.GAMEPLAY_CONFIG.physicsOptions;
        _character = character;
        _transform = transform;
        BoxCollider = GetComponent<BoxCollider>();
        _state = new CharacterMovementState();
        _velocity = Vector3.zero;
        _currentPosition = _desiredPosition = _transform.position;
        // Only the starting capacity; ApplyMomentum limits the queue to six samples.
        momentumCacheX = new Queue<float>(30);
        momentumMultiplier = _character.CharacterInfo.physics.momentumMultiplier;
        momentumMultiplierAir = _character.CharacterInfo.physics.momentumMultiplierAir;
        CalculateJumpData();

        _jumpVarCache = new List<JumpVariables>();
        // The small and full jumps are cached up front so GetJumpVars finds them without building
        // new entries during play.
        JumpVariables smallJumpVars = new JumpVariables(_character.CharacterInfo.physics.weight, _character.CharacterInfo.physics.smallJumpForce, _character.CharacterInfo.physics.frictionInAir, _character.CharacterInfo.physics.maxFreeFallSpeed);
        JumpVariables jumpVars = new JumpVariables(_character.CharacterInfo.physics.weight, _character.CharacterInfo.physics.jumpForce, _character.CharacterInfo.physics.frictionInAir, _character.CharacterInfo.physics.maxFreeFallSpeed);
        _jumpVarCache.Add(smallJumpVars);
        _jumpVarCache.Add(jumpVars);
    }

    /// <summary>
    /// Takes this frame's root motion distance and clears z so movement stays in the 2D plane;
    /// DoInputUpdate consumes it once and ResetState clears it.
    /// </summary>
    public void SetRootMotion(Vector2 rootMotion)
    {
		_rootMotionDisplacement = rootMotion;
		_rootMotionDisplacement.z = 0;
    }

	/// <summary>
	/// Largest X velocity correction one push can apply; CheckPlayerPlayerCollision scales it by
	/// how deep the overlap is.
	/// </summary>
	private float MAX_FORCE_DETERIORATION = 3;

	/// <summary>
	/// Vertical margin taken off the push collider heights when deciding whether two characters
	/// overlap in height.
	/// </summary>
	private float VERTICAL_PUSH_TRESHOLD = 0.35f;

	/// <summary>
	/// A grounded, stunned character whose vertical external force is below -1 counts as slammed
	/// into the ground in CheckBounce.
	/// </summary>
	float groundSlamTreshold = -1;


	/// <summary>
	/// Estimates seconds to fall a height: the character accelerates under weight-scaled gravity up
	/// to the maximum fall speed, then covers the rest at that speed. Example with gravity times
	/// weight of magnitude 20, max fall 10 and height 10: reaching 10 takes 0.5 s and covers 2.5
	/// units, the remaining 7.5 units take 0.75 s, so the total is 1.25 s.
	/// </summary>
	public float GetFallTime(float height)
    {
        float wByG = Mathf.Abs(GameplayController.GAMEPLAY_CONFIG.gravity * _character.CharacterInfo.physics.weight);

        float timeToReachMaxFall = Mathf.Abs(_character.CharacterInfo.physics.maxFreeFallSpeed) / wByG;

        float fallSpeedEquilibrium = (height - (wByG * Mathf.Pow(timeToReachMaxFall, 2)) / 2) / Mathf.Abs(_character.CharacterInfo.physics.maxFreeFallSpeed);
       
        float ret = timeToReachMaxFall + fallSpeedEquilibrium;
        return ret;
    }

    /// <summary>
    /// Gravity is expected to be negative, so -gravity times weight is the downward acceleration.
    /// t1 and t2 are apex heights v²/2a, and the air times sqrt(2h/a) reduce to v/a. Example: jump
    /// force 10 with acceleration 20 gives height 2.5 and apex time 0.5 s.
    /// </summary>
    private void CalculateJumpData()
    {
        float jumpSpeed = _character.CharacterInfo.physics.jumpForce;
        float smallJumpSpeed = _character.CharacterInfo.physics.smallJumpForce;

        /**
         * v = 0 (initial vel)
         * t = (v-v0)/a ; ta = vmax - 0 - > tvmax = gV + tv0 == t = v/g
         * d = v0 * t + 0,5*g*t^2; 
         * 
         **/

        float t1 = Mathf.Pow(jumpSpeed, 2) / ((-GameplayController.GAMEPLAY_CONFIG.gravity * _character.CharacterInfo.physics.weight) * 2f);
        float t2 = Mathf.Pow(smallJumpSpeed, 2) / ((-GameplayController.GAMEPLAY_CONFIG.gravity * _character.CharacterInfo.physics.weight) * 2f);

        _baseAirTime = Mathf.Sqrt((t1 * 2) / (-GameplayController.GAMEPLAY_CONFIG.gravity * _character.CharacterInfo.physics.weight));
        _smallBaseAirTime = Mathf.Sqrt((t2 * 2) / (-GameplayController.GAMEPLAY_CONFIG.gravity * _character.CharacterInfo.physics.weight));
    }

    /// <summary>
    /// Dispatches to one easing curve. The cubic Out case negates the change because EaseOutCubic
    /// negates it again, so both cubic modes run from startVal to startVal plus changeInVal. InOut
    /// exists only for the sine curve; the other curves log an error and return 0 for it, and
    /// EaseType.None falls through to a linear interpolation.
    /// </summary>
    public static float CallEaseFunction(EaseType type, EaseMode mode, float currentTime, float startVal, float changeInVal, float duration)
    {
        switch (type)
        {
            case EaseType.Cubic:
                if (mode == EaseMode.In)
                {
                    return EaseInCubic(currentTime, startVal, changeInVal, duration);
                }
                else if (mode == EaseMode.Out)
                {
                    return EaseOutCubic(currentTime, startVal, -changeInVal, duration); //Reverse cubic
                }
                else
                {
                    Debug.LogError("Cubic ease IN/OUT not implemented!");
                    return 0;
                }

            case EaseType.Quadratic:
                if (mode == EaseMode.In)
                {
                    return EaseInQuadratic(currentTime, startVal, changeInVal, duration);
                }
                else if (mode == EaseMode.Out)
                {
                    return EaseOutQuadratic(currentTime, startVal, changeInVal, duration);
                }
                else
                {
                    Debug.LogError("Quadratic ease IN/OUT not implemented!");
                    return 0;
                }
            case EaseType.Sinusoidal:
                if (mode == EaseMode.In)
                {
                    return EaseInSin(currentTime, startVal, changeInVal, duration);
                }
                else if (mode == EaseMode.Out)
                {
                    return EaseOutSin(currentTime, startVal, changeInVal, duration);
                }
                else
                {
                    return EaseInOutSin(currentTime, startVal, changeInVal, duration);
                }

            default:
                return startVal + changeInVal * currentTime / duration;
        }
    }

    #region Easing functions

    /// <summary>
    /// Reversed cubic: with t shifted to run from -1 to 0, (t³+1) rises quickly from 0 and flattens
    /// at 1. The leading minus means callers pass a negated change, as CallEaseFunction does.
    /// </summary>
    public static float EaseOutCubic(float currentTime, float startVal, float changeInVal, float duration)
    {
        currentTime = currentTime / duration;
        currentTime--;
        return -changeInVal * (currentTime * currentTime * currentTime + 1) + startVal;
    }

    /// <summary>
    /// Starts flat and speeds up: at half duration only an eighth of the change has been applied,
    /// since 0.5³ is 0.125.
    /// </summary>
    public static float EaseInCubic(float currentTime, float startVal, float changeInVal, float duration)
    {
        currentTime = currentTime / duration;
        return changeInVal * currentTime * currentTime * currentTime + startVal;
    }

    /// <summary>
    /// Fast start, flat end: at half duration three quarters of the change has been reached, since
    /// -0.5 × (0.5 - 2) is 0.75.
    /// </summary>
    public static float EaseOutQuadratic(float currentTime, float startVal, float changeInVal, float duration)
    {
        currentTime = currentTime / duration;
        return -changeInVal * currentTime * (currentTime - 2) + startVal;
    }

    /// <summary>
    /// Slow start: at half duration a quarter of the change has been reached, since 0.5² is 0.25.
    /// </summary>
    public static float EaseInQuadratic(float currentTime, float startVal, float changeInVal, float duration)
    {
        currentTime = currentTime / duration;
        return changeInVal * currentTime * currentTime + startVal;
    }

    /// <summary>
    /// Quarter-cosine curve: zero slope at the start and the full change at t equal to duration.
    /// </summary>
    public static float EaseInSin(float currentTime, float startVal, float changeInVal, float duration)
    {
        return -changeInVal * Mathf.Cos(currentTime / duration * (Mathf.PI / 2f)) + changeInVal + startVal;
    }

    /// <summary>
    /// Quarter-sine curve: steepest at the start and flat when t reaches duration.
    /// </summary>
    public static float EaseOutSin(float currentTime, float startVal, float changeInVal, float duration)
    {
        return changeInVal * Mathf.Sin(currentTime / duration * (Mathf.PI / 2f)) + startVal;
    }

    /// <summary>
    /// Half cosine scaled by the change, slow at both ends and exactly half the change at mid
    /// duration.
    /// </summary>
    public static float EaseInOutSin(float currentTime, float startVal, float changeInVal, float duration)
    {
        return -changeInVal / 2.0f * (Mathf.Cos(Mathf.PI * currentTime / duration) - 1.0f) + startVal;
    }
    #endregion

    /// <summary>
    /// Finds the launch speed that, decaying along the chosen ease-out curve to zero over duration,
    /// climbs the given height. Air friction times duration is first removed from the height. Each
    /// loop sums the curve's remaining fraction at every input frame, from 1 at t = 0 toward 0, so
    /// height = force·dt·sum. Example, quadratic with duration 0.5, dt 0.125, height 2.5 and no
    /// friction: the fractions are 1, 0.5625, 0.25 and 0.0625, which sum to 1.875, so the force is
    /// 2.5 / 0.234 ≈ 10.67. EaseType.None returns startForce unchanged.
    /// </summary>
    public static float AdjustForceToEaseOut(EaseType easeMode, float startForce, float height, float duration, float frictionInAir)
    {
        float durationInFrames = duration / GameplayController.InputDeltaTime;
        float frictionInDurationWithSettedDuration = GameplayController.InputDeltaTime * frictionInAir * durationInFrames;
        height -= frictionInDurationWithSettedDuration;

        switch (easeMode)
        {

            case EaseType.Cubic:
                float auxCubic = 0;
                for (float time = 0; time < duration; time += GameplayController.InputDeltaTime)
                {
                    auxCubic += (-1 * (Mathf.Pow(time / duration - 1, 3) + 1) + 1); //ease out cubic, with easeInCubic start and destination
                }
                float adjustedForceCubic = height / (GameplayController.InputDeltaTime * auxCubic);
                return adjustedForceCubic;

            case EaseType.Quadratic:
                float auxQuadratic = 0;
                for (float time = 0; time < duration; time += GameplayController.InputDeltaTime)
                {
                    auxQuadratic += (time / duration * (time / duration - 2) + 1); //ease out quadratic, with easeInQuadratic start and destination
                }
                float adjustedForceQuadratic = height / (GameplayController.InputDeltaTime * auxQuadratic);
                return adjustedForceQuadratic;
            case EaseType.Sinusoidal:
                float auxSin = 0;
                for (float time = 0; time < duration; time += GameplayController.InputDeltaTime)
                {
                    auxSin += (1 - Mathf.Sin(time / duration * (Mathf.PI / 2f)));
                }
                float adjustedForceSin = height / (GameplayController.InputDeltaTime * auxSin);
                return adjustedForceSin;

            default:
                return startForce;
        }
    }

    /// <summary>
    /// Commits the previous step by moving the transform, current and custom positions onto the
    /// desired position, so the next DoInputUpdate starts there with no pending custom move. It
    /// also clears _frameUpdated, so SetDesiredPosition calls go to the custom slot until the frame
    /// is processed.
    /// </summary>
    public void CorrectPositionForInputFrame()
    {
        _frameUpdated = false;
        _transform.position = _currentPosition = _customDesiredPosition = _desiredPosition;
    }

    /// <summary>
    /// Updates result values and stores data for next frame
    /// </summary>
    public virtual void DoInputUpdate()
    {
        // Hit stun scales the weight by the knockback multiplier. gravityVal is the velocity
        // change for one frame, negative when gravity is negative.
        float characterWeight = _character.CharacterInfo.physics.weight;
        if (_character.Controller.StunTime > 0f) characterWeight *= _character.CharacterInfo.physics.knockbackWeightMultiplier;
        float gravityVal = GameplayController.GAMEPLAY_CONFIG.gravity * characterWeight * GameplayController.InputDeltaTime;
        // While frozen, no forces are integrated: only the ray data refreshes and platform logic
        // runs, with zero own displacement.
        bool frozenTime = GameplayController.Instance.IsFrozen(_character);

        if (!frozenTime)
        {
            // A custom position set before this frame takes priority over simulation. The step is
            // skipped, and the next CorrectPositionForInputFrame moves the character there.
            if (_customDesiredPosition != _currentPosition)
            {
                _desiredPosition = _customDesiredPosition;
                ResetState();
                _frameUpdated = true;

                return;
            }
            // Disabled or grabbed characters do not simulate, but their one-frame inputs are still
            // cleared.
            if (!enabled || _character.BehaviourState.IsGrabbed)
            {
                ResetState();
                _frameUpdated = true;

                return;
            }

            CheckResetMomentum();

            DampHorizontalKBForce();

            // Input sets X velocity directly each frame instead of accelerating; vertical speed
            // comes only from the external force.
            _velocity.x = _horizontalMovementInput; //Basic velocity movement. Player controlled by dev on U.I.E.

            _velocity.y = 0f; // we use Vertical external forces and auto calculate everything to have our DOWN velocity. The input can move us up automatically
            // The one-frame hit force joins the persistent external force here, so it keeps acting
            // and decays through friction on later frames.
            _externalForce += _hitSelfAppliedForce; //applied externals

            // kb desacceleration on inverse force
            if (_horizontalMovementInput != 0f && _externalForce.x != 0f)
            {
                // When a hit-stunned or hurt-falling character steers against horizontal
                // knockback, the input is added to the knockback each frame. For example, input -6
                // at dt 1/60 takes 0.1 off a +10 knockback per frame.
                if (Mathf.Sign(_externalForce.x) != Mathf.Sign(_horizontalMovementInput))
                {
                    if (_character.Controller.StunTime > 0f || _character.BehaviourState.IsStunned || _character.MovesHelper.HurtFalling
                        || _character.CurrentBasicMove == _character.MovesHelper.BasicMoves.bm_hurtKnockbackLauncherLoop )
                    {
                        _externalForce.x += _horizontalMovementInput * GameplayController.InputDeltaTime;
                    }
                }
            }
            // external forces and damping based on KB
            //-------
            gravityVal = JumpEase(gravityVal);

            // need to keep the gravity on the air
            if (_character.CurrentMove.Move && _character.CurrentMove.Move.ignoreGravity && !State.IsCollidingBelow)
            {
                // Moves that ignore gravity in the air scale gravity by a curve sampled at the
                // current animation frame. When the all-frames flag is set the factor is 0 and
                // gravity is removed entirely.
                float timeIndex = _character.CurrentMove.Move.ignoreGravityOnAllAnimationFrames ? 0 : _character.CurrentMove.Move.ignoreGravityCurve.Evaluate(_character.MecanimHelper.CurrentAnimationData.normalizedTime * _character.MecanimHelper.CurrentAnimationData.totalFrames );
                gravityVal *= timeIndex;
            }

            // Gravity accumulates while the sum stays above maxFreeFallSpeed, which is negative.
            // If adding it would pass that speed, the force is set to exactly that speed, and a
            // force already at or beyond it is left as is. Example with max -10, force -9.8 and
            // gravity -0.5: the result is -10.
            float gravityForce = _externalForce.y + gravityVal;
            if (gravityForce > _character.CharacterInfo.physics.maxFreeFallSpeed)
            {
                _externalForce.y += gravityVal;  //gravity downwards , max
            }
            else if(_externalForce.y > _character.CharacterInfo.physics.maxFreeFallSpeed)
            {
                _externalForce.y -= _externalForce.y - _character.CharacterInfo.physics.maxFreeFallSpeed;  //gravity downwards , max
            }
            // Friction decays every component of the external force toward zero unless the current
            // move disables it.
            if (!_character.CurrentMove.Move || !_character.CurrentMove.Move.ignoreFriction)
            {
                ApplyFriction(ref _externalForce);
            }

            // Velocity is now input plus persistent forces, so knockback adds to walking speed
            // rather than replacing it.
            _velocity += _externalForce; //External Forces override our actual velocity. Friction Is applied depending on their stacked value

            // Momentum is skipped only when the fixed-move-distance debug mode is active.
            if (!GameplayController.DEBUG.enabled || !GameplayController.DEBUG.characterMovement || GameplayController.DEBUG.characterMovement_FixedMoveDistance <= 0f)
            {
                ApplyMomentum();
            }

            // Pushing runs after input, forces and momentum are summed, because it reads the
            // combined velocity to predict the overlap.
            CheckPlayerPlayerCollision();

            // Constant forces, including push corrections written by other characters during their
            // own updates, are added after friction so they are not damped.
            _velocity += _constantSelfAppliedForce;

			// Moves that ignore external forces wipe every accumulated force and keep only one
			// frame of gravity as vertical velocity.
			if (_character.CurrentMove.Move && _character.CurrentMove.Move.ignoreExternalForces)
            {
                _constantSelfAppliedForce = _hitSelfAppliedForce = _externalForce = _velocity = Vector3.zero;
                _velocity.y = gravityVal; //Apply gravity so we keep the "falling with no gravity feel"
            }

            // Root motion that would carry the character off a platform edge has its outward X
            // zeroed before it is added to velocity.
            RootMotionEdgeBalance();

			// Root motion is a per-frame distance; dividing by the delta here and multiplying by
			// it on the next line gives back the same distance.
			_velocity += _rootMotionDisplacement / GameplayController.InputDeltaTime;

			// Displacement for this frame; the collision passes below clip this vector, while the
			// velocity keeps the unclipped value for CheckBounce.
			_displacement = _velocity * GameplayController.InputDeltaTime;
            _displacement += _internalDisplacementForce * GameplayController.InputDeltaTime;
            // Refreshes the movement state from the current collider bounds and skin width; this
            // must come before the ray spacing and every raycast, which read its ray origins.
            State.Reset(BoxCollider.bounds, _physicsOptions.skinWidth);

            UpdateRaySpacing();

            if (enabled)
            {
                // Rays assume the collider centre sits on the pivot in X. A mismatch over 0.0001
                // logs an error and disables the component, which sends later frames through the
                // early return above.
                if (Mathf.Abs(State.RayBottomCenter.x - _currentPosition.x) > SMALL_VALUE)//float percision is a characteristc of floating point numbers. 0.0000001f isnt 0 with floats
                {
                    Debug.LogError("Collider center is not on pivot center on global X!", this);
                    enabled = false;
                }
            }
            // Cleared so that CheckBounce only reflects off surfaces hit during this frame.
            horizontalCollisionNormal = null;
            verticalCollisionNormal = null;

            DrawDebugCollider();

            // Warp hole pull is added to the displacement before collision, so walls and floors
            // still stop it.
            WarpholeLogic();

            // Ground is probed before the horizontal pass because HorizontalCollisions needs the
            // slope data for descending.
            DetectGround(_displacement);

            if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement)
            {
                State.DrawOverlap();
            }

            // Horizontal resolution comes first because climbing or descending a slope there
            // changes Y, which the vertical passes then clip. Moving up also clears the edge
            // state, since a rising character has no platform edge.
            if (_displacement.x != 0f)
            {
                HorizontalCollisions(ref _displacement);
            }

            if (_displacement.y < 0)
            {
                DownCollisions(ref _displacement);
            }
            else if (_displacement.y > 0)
            {
                UpCollisions(ref _displacement);
                ResetEdgeBalance();
            }


            // Reports input only when some X velocity remained after the forces were combined.
            _horizontalMovement = _velocity.x != 0 ? _horizontalMovementInput : 0;

            // Edge balance needs the edge flags set by DownCollisions, so it runs after collisions
            // and before the air bookkeeping.
            EdgeBalance();
            AirMovementLogic();
        }
        else
        {
            // Frozen frames only refresh ray data, so that casts and edge checks stay aligned with
            // the collider.
            State.UpdateRayCastPositions(BoxCollider.bounds, _physicsOptions.skinWidth);
            UpdateRaySpacing();

            _displacement = Vector3.zero;
        }

        // Platform membership and ledge state are updated even while frozen.
        CheckIfOnMovingPlatform();
        if (State.IsGrounded)
        {
            State.LedgeGrabPoint = null;
        }

        // Platform motion is added after this character's own collisions and resolved separately,
        // so the character rides the platform even when its own movement was blocked.
        if (State.OnMovingPlatform)
        {
            AddMovingPlatformDisplacement();
        }

        // Guards against a zero delta, which would make the derived velocity infinite.
        if (GameplayController.InputDeltaTime > 0f)
        {
            // Velocity is re-derived from the clipped displacement, so a wall hit leaves X
            // velocity at zero for the next frame. CheckBounce compares this value with the
            // pre-clip velocity to pick the bounce axis.
            Vector3 tmpVelocity = _displacement / GameplayController.InputDeltaTime;
            if (!frozenTime)//Character stop and blood animation on grounded
            {
                CheckBounce(tmpVelocity);
            }
            _velocity = tmpVelocity;
        }

        // Only the desired position changes here; DoUpdate moves the transform and
        // CorrectPositionForInputFrame moves the current position.
        _desiredPosition = _currentPosition + _displacement;

        // When frozen, one-frame inputs are kept so they apply once time resumes.
        if (!frozenTime)
        {
            ResetState();
        }
        _frameUpdated = true;
    }

    /// <summary>
    /// Adds the platform's movement for this frame and resolves it with the moving-platform
    /// collision variants, horizontal first, then down, then up; the downward variant ignores the
    /// platform's own collider.
    /// </summary>
    private void AddMovingPlatformDisplacement()
    {
        _displacement += _movingPlatformDisplacement;
        if (_displacement.x != 0f)
        {
            HorizontalCollisionMovingPlatform(ref _displacement);
        }

        if (_displacement.y < 0)
        {
            DownCollisionMovingPlatform(ref _displacement);
        }

        if (_displacement.y > 0)
        {
            UpCollisionMovingPlatform(ref _displacement);
        }

        _movingPlatformDisplacement = Vector3.zero;
    }

    /// <summary>
    /// Keeps registration with a moving platform in line with what is under the character. Landing
    /// on, or switching to, ground found in the controller's platform dictionary registers the
    /// character. Moving onto other ground unregisters it, as does leaving the ground, unless the
    /// character hangs on one of that platform's ledge grab points and so keeps moving with it.
    /// </summary>
    private void CheckIfOnMovingPlatform()
    {
        if (State.IsCollidingBelow)
        {
            // First grounded frame: register if the ground object is a moving platform.
            if (!State.WasGroundedLastFrame) //Stepped on a moving platform?
            {
                if (GameplayController.Instance.MovingPlatforms.ContainsKey(State.GroundObject))
                {
                    MovingPlatform mPlatform = GameplayController.Instance.MovingPlatforms[State.GroundObject];
                    mPlatform.RegisterObject(_character);
                    State.OnMovingPlatform = true;
                    State.MovingPlatform = mPlatform;
                }
            }
            else if (State.GroundObject != State.GroundObjectPreviousFrame)
            {
                if (!State.OnMovingPlatform)
                {
                    if (GameplayController.Instance.MovingPlatforms.ContainsKey(State.GroundObject)) //Fell on a moving platform?
                    {
                        MovingPlatform mPlatform = GameplayController.Instance.MovingPlatforms[State.GroundObject];
                        mPlatform.RegisterObject(_character);
                        State.OnMovingPlatform = true;
                        State.MovingPlatform = mPlatform;
                    }
                }
                else if (!GameplayController.Instance.MovingPlatforms.ContainsKey(State.GroundObject))//left a moving platform
                {
                    State.MovingPlatform.RemoveObject(_character);
                    State.OnMovingPlatform = false;
                    State.MovingPlatform = null;
                }
                else
                {
                    // Stepping directly from one moving platform to another swaps the
                    // registration.
                    MovingPlatform mPlatform = GameplayController.Instance.MovingPlatforms[State.GroundObject];
                    if (mPlatform != State.MovingPlatform)
                    {
                        State.MovingPlatform.RemoveObject(_character);
                        mPlatform.RegisterObject(_character);
                        State.OnMovingPlatform = true;
                        State.MovingPlatform = mPlatform;
                    }
                }
            }
        }
        else if (State.OnMovingPlatform)
        {
            if (!CharacterLedgeGrabbedOnMovingPlatform(State.MovingPlatform))
            {
                State.MovingPlatform.RemoveObject(_character);
                State.OnMovingPlatform = false;
                State.MovingPlatform = null;
            }
        }
    }

    /// <summary>
    /// True only when a ledge grab point is set and it matches one of this platform's points.
    /// </summary>
    private bool CharacterLedgeGrabbedOnMovingPlatform(MovingPlatform mPlatform)
    {
        if (State.LedgeGrabPoint != null)
        {
            for (int i = 0; i < mPlatform.ledgeGrabPoints.Length; i++)
            {
                if (mPlatform.ledgeGrabPoints[i] == State.LedgeGrabPoint)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// After the apex only, horizontal knockback is lerped each frame with factor 5·dt: toward zero
    /// when there is no stun time, or toward the force times the configured deterioration while
    /// stun time remains. Example at dt 1/60 with no stun: a force of 12 becomes 12 - 12 × (1/12) =
    /// 11.
    /// </summary>
    private void DampHorizontalKBForce()
    {
        if (State.AirApexReached) // have to deceletate on vertical an horizontal
        {

            if (_character.Controller.StunTime > 0)
            {
                _externalForce.x = Mathf.Lerp(_externalForce.x, _externalForce.x * GameplayController.GAMEPLAY_CONFIG.hitOptions.knockBackHorizontalForceDetoration, GameplayController.InputDeltaTime * 5);
            }
            else
            {
                _externalForce.x = Mathf.Lerp(_externalForce.x, 0, GameplayController.InputDeltaTime * 5);
            }
        }
    }

    /// <summary>
    /// Clears both edge flags and the stored edge collider; called when moving up or when
    /// DownCollisions finds no ground.
    /// </summary>
    private void ResetEdgeBalance()
    {
        currentPlatformCollider = null;
        State.OnPlatformEdgeRight = false;
        State.OnPlatformEdgeLeft = false;
    }
    private void RootMotionEdgeBalance() //If a move has rootMotion and is doing it on platform edge, with this we control it
    {
        if (_character.CurrentMove.Move)
        {
            if (_character.CurrentMove.Move.applyRootMotion && !_character.CurrentMove.Move.allowRootMotionAtPlatformEdge)
            {
                // The outer test admits either edge; the inner tests zero only the outward
                // component (positive X on the right edge, negative on the left), so zero or
                // inward root motion passes through.
                if ((State.OnPlatformEdgeLeft && _rootMotionDisplacement.x <= 0f) || (State.OnPlatformEdgeRight && _rootMotionDisplacement.x >= 0))
                {
                    if (State.OnPlatformEdgeRight && _rootMotionDisplacement.x > 0f) // we allow rootmotion to move outwards of the platform
                    {
                        _rootMotionDisplacement = _rootMotionDisplacement.SetX(0);
                    }
                    if (State.OnPlatformEdgeLeft && _rootMotionDisplacement.x < 0f)
                    {
                        _rootMotionDisplacement = _rootMotionDisplacement.SetX(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pulls the character toward a warp hole centre when it is within the radius and no more than
    /// 0.5 units below the centre. Magnitude is distance over radius, 0 at the centre and 1 at the
    /// rim; e.g. radius 4 and distance 2 give 0.5.
    /// </summary>
    private void WarpholeLogic()
    {
        _isInWarpHole = false;
        if (_projectileWarpHoleInfo != null)
        {
            float dist = Vector2.Distance(_projectileWarpHoleInfo.position, _currentPosition);
            float magnitude = (dist / _projectileWarpHoleInfo.radius);
            bool calcForceY = _projectileWarpHoleInfo.position.y - _currentPosition.y > 0.5f;

            if (magnitude <= 1 && !calcForceY)
            {
                // Horizontal pull runs from minForceX at the centre to maxForceX at the rim, e.g.
                // 2 and 6 give 4 at magnitude 0.5, or about 0.067 per frame at dt 1/60.
                float forceX = _projectileWarpHoleInfo.minForceX + (_projectileWarpHoleInfo.maxForceX - _projectileWarpHoleInfo.minForceX) * magnitude;
                float relativeForceX = forceX * GameplayController.InputDeltaTime;

                float xDir = _projectileWarpHoleInfo.position.x < _currentPosition.x ? -1 : 1;
                relativeForceX = relativeForceX * xDir;

                _displacement.x += relativeForceX;
                float distX = Mathf.Abs(_projectileWarpHoleInfo.position.x - _currentPosition.x);
                // The whole X displacement, the character's own movement included, is capped at
                // the remaining X distance, so the pull never carries the character past the
                // centre.
                if (Mathf.Abs(_displacement.x) > distX)
                {
                    _displacement.x = Mathf.Sign(_displacement.x) * distX;
                }

                float forceY = 0;

                // Vertical pull is interpolated the same way and always subtracted from Y, so it
                // moves the character down whichever side of the centre it is on.
                forceY = _projectileWarpHoleInfo.minForceY + (_projectileWarpHoleInfo.maxForceY - _projectileWarpHoleInfo.minForceY) * magnitude; //circumference linear

                _isInWarpHole = true;
                float relativeForceY = forceY * GameplayController.InputDeltaTime;
                _displacement.y -= relativeForceY;
            }
        }
    }

    /// <summary>
    /// Render-rate step: the controller's smoothing places the transform between the current and
    /// desired positions, while physics keeps using the unsmoothed values.
    /// </summary>
    public void DoUpdate()
    {
        _transform.position = GameplayController.Instance.SmoothPosition(_currentPosition, _desiredPosition); //back to correct position after new ThinkIteration
    }

    /// <summary>
    /// After this frame's update the value replaces the result directly. Before the update it goes
    /// to the custom slot, which DoInputUpdate then honours instead of simulating.
    /// </summary>
    public void SetDesiredPosition(Vector3 position)
    {
        if (_frameUpdated)
        {
            _desiredPosition = position;
        }
        else
        {
            _customDesiredPosition = position;
        }
    }
    /// <summary>
    /// Used for inspector calibration
    /// </summary>
    /// <param name="position"></param>
    public void SetPosition(Vector3 position, bool resetState = true)
    {
        // Sets every position slot at once, so no interpolation and no pending custom move
        // survive. With resetState false, the one-frame inputs and ignore flags are kept;
        // FallThrowPlatform calls it that way.
        _transform.position = _currentPosition = _customDesiredPosition = _desiredPosition = position;
        if (resetState)
        {
            ResetState();
        }
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        SetPosition(position);
        _transform.rotation = rotation;
    }
    /// <summary>
    /// Both passes run only while grounded, and only when no move runs or the move uses root motion
    /// without edge permission. The first pulls momentum-driven sliding toward a resting point just
    /// inside the edge. The second handles slow walking toward an edge with no root motion: it
    /// moves the X displacement to that point and may start the edge-balance animation.
    /// </summary>
    private void EdgeBalance()
    {
        // Edge balance modifies displacement, so player rotates before falling and looks natural
        // we have to apply rootmotion checks on platform edge before updating the displacement
        if (State.IsGrounded)
        {
            if (!_character.CurrentMove.Move || (_character.CurrentMove.Move.applyRootMotion && !_character.CurrentMove.Move.allowRootMotionAtPlatformEdge))
            {
                if ((State.OnPlatformEdgeLeft && _momentumValueX < 0) || (State.OnPlatformEdgeRight && _momentumValueX > 0))
                {
                    // The resting point is the platform's edge X moved inward by half the bottom
                    // ray span minus 0.01. For example, edge 10 and span 1 on the right edge give
                    // 9.51, which puts the outer bottom ray origin 0.01 past the edge.
                    float colliderEdgeX = State.OnPlatformEdgeLeft ? currentPlatformCollider.bounds.min.x : currentPlatformCollider.bounds.max.x;
                    float halfSize = Mathf.Abs(State.RayBottomRight.x - State.RayBottomLeft.x) / 2f; //hard to explain, but uses the raycast extent to avoid firstframe problems (?)
                    halfSize -= 0.01f;
                    float finalX = colliderEdgeX + halfSize * (State.OnPlatformEdgeLeft ? 1 : -1);
                    float relativePosX = finalX - _currentPosition.x;

                    // The lerp factor 200·dt is above 1 at any rate below 200 Hz (3.33 at 60 Hz),
                    // and Mathf.Lerp clamps it, so linearX then equals the offset to the resting
                    // point. The next line moves X onto that target when it lies between zero and
                    // the current X, e.g. 0.2 toward the edge with target 0.15 becomes 0.15.
                    float linearX = Mathf.Lerp(_momentumValueX * GameplayController.InputDeltaTime, relativePosX, GameplayController.InputDeltaTime * 200);

                   // this is important to ensure last balance frame, it works as a clamp
                    _displacement = _displacement.SetX(_displacement.x - Math.Abs(_displacement.x - linearX) * Mathf.Sign(_displacement.x));
                }
            }
        }

        if (State.IsGrounded)
        {
            // Slow approach toward an edge, below run speed times speedPercentToFallDown, is
            // treated as balancing rather than falling off.
            if ((State.OnPlatformEdgeLeft && _velocity.x <= 0) || (State.OnPlatformEdgeRight && Velocity.x >= 0))
            {
                if (Mathf.Abs(_velocity.x) < _character.RunSpeed * GameplayController.GAMEPLAY_CONFIG.physicsOptions.speedPercentToFallDown)
                {
                    if (!_character.CurrentMove.Move || (_character.CurrentMove.Move.applyRootMotion && !_character.CurrentMove.Move.allowRootMotionAtPlatformEdge)) // we skip when rootMotionActive, so displacement isnt affected
                    {
                        if (_rootMotionDisplacement.x == 0)
                        {
                            float colliderEdgeX = State.OnPlatformEdgeLeft ? currentPlatformCollider.bounds.min.x : currentPlatformCollider.bounds.max.x;
                            float halfSize = Mathf.Abs(State.RayBottomRight.x - State.RayBottomLeft.x) / 2f; //hard to explain, but uses the raycast extent to avoid firstframe problems (?)
                            halfSize -= 0.01f;
                            float finalX = colliderEdgeX + halfSize * (State.OnPlatformEdgeLeft ? 1 : -1);
                            float relativePosX = finalX - _currentPosition.x;
                            float linearX = Mathf.Lerp(_displacement.x, relativePosX, GameplayController.InputDeltaTime * 200);
                            _displacement = _displacement.SetX(linearX);
                            // The balance animation starts only if the character faces off the
                            // edge, is in idle or locomotion, and the clip exists.
                            if ((State.OnPlatformEdgeLeft && _character.DirectionSign == -1) || (State.OnPlatformEdgeRight && _character.DirectionSign == 1))
                            {
                                if (_character.CurrentBasicMove != _character.MovesHelper.BasicMoves.bm_edgeBalance)
                                {
                                    if (_character.CurrentBasicMove == _character.MovesHelper.BasicMoves.bm_idle || _character.CurrentBasicMove == _character.MovesHelper.BasicMoves.bm_locomotion)
                                    {
                                        if (_character.MovesHelper.BasicMoves.bm_edgeBalance.clip1 != null) // if there is animation on this state
                                        {
                                            _character.MovesHelper.PlayBasicMove(_character.MovesHelper.BasicMoves.bm_edgeBalance);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must be called every frame the hole should act, because ResetState clears the stored data.
    /// </summary>
    internal void SetWarpHoleData(ProjectileWarpHoleInfo projectileWarpHoleInfo)
    {
        _projectileWarpHoleInfo = projectileWarpHoleInfo;
    }

    /// <summary>
    /// Debug only: outlines the collider bounds in green while moving, plus a vertical line from
    /// the bottom-edge midpoint to the top-edge midpoint.
    /// </summary>
    private void DrawDebugCollider()
    {
        if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement)
        {
            if (_displacement != Vector3.zero)
            {
                Bounds bounds = BoxCollider.bounds;

                Vector2 bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
                Vector2 bottomRight = new Vector2(bounds.max.x, bounds.min.y);
                Vector2 topLeft = new Vector2(bounds.min.x, bounds.max.y);
                Vector2 topRight = new Vector2(bounds.max.x, bounds.max.y);
                Vector2 centerLeft = ((Vector2)bounds.min + bottomRight) / 2f;
                Vector2 centerRight = (topLeft + (Vector2)bounds.max) / 2f;

                Debug.DrawLine(bottomLeft, bottomRight, Color.green);
                Debug.DrawLine(bottomLeft, topLeft, Color.green);
                Debug.DrawLine(topLeft, topRight, Color.green);
                Debug.DrawLine(bottomRight, topRight, Color.green);
                Debug.DrawLine(centerLeft, centerRight, Color.green);
            }
        }
    }

    /// <summary>
    /// Ends an input frame. One-frame inputs (movement input, root motion, internal displacement,
    /// self-applied forces, warp hole and ignore flags) are copied to their last-frame fields where
    /// needed and then cleared. The persistent external force is kept.
    /// </summary>
    private void ResetState()
    {
        _horizontalMovementInputLastFrame = _horizontalMovementInput;
        _horizontalMovementInput = 0f;

		_rootMotionDisplacementLastFrame = _rootMotionDisplacement;
		_rootMotionDisplacement = Vector3.zero;

        _internalDisplacementForce = Vector3.zero;
        _hitSelfAppliedForceLastFrame = _hitSelfAppliedForce;
        _constantSelfAppliedForceLastFrame = _constantSelfAppliedForce;
        _constantSelfAppliedForce = Vector3.zero;
        _hitSelfAppliedForce = Vector3.zero;
        _externalForceLastFrame = _externalForce;
        _velocityLastFrame = _velocity;
        _projectileWarpHoleInfo = null;

        // Vertical force pushing into a ceiling or floor that was hit this frame is zeroed, so it
        // does not build up against the surface.
        if (_state.IsCollidingAbove && _externalForce.y > 0f)
        {
            _externalForce.y = 0f;
        }

        if (_state.IsCollidingBelow)
        {
            if (_externalForce.y < 0f)
            {
                _externalForce.y = 0f;
            }

            if (!_state.WasGroundedLastFrame)
            {
              _currentJumpTimer = _currentJumpDuration = 0;
            }
        }

        ignoreOneWayPlatformThisFrame = false;
        ignoreDownCollisionThisFrame = false;
        ignoreColliderCollisionThisFrame = null;
    }

    /// <summary>
    /// Replaces the constant gravity step with whatever change moves the vertical force onto the
    /// configured ease curve, only while an eased segment runs. Rising, the target decays from
    /// _currentJumpForce to 0; falling, it eases in from 0 toward maxFreeFallSpeed. Example,
    /// quadratic rising with force 10, duration 0.5 and timer 0.25: the target is 10 - 10 × 0.75 =
    /// 2.5, so a current force of 3 gives gravity -0.5.
    /// </summary>
    private float JumpEase(float gravityVal)
    {
        if (GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType != EaseType.None && _currentJumpDuration > 0f && _currentJumpTimer < _currentJumpDuration)
        {
            if (_externalForce.y > 0f)
            {
                float desiredExternalForce = CallEaseFunction(GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType, CharacterMovement.EaseMode.Out, _currentJumpTimer, _currentJumpForce, -_currentJumpForce, _currentJumpDuration); //Floating point precision error (EG: 11.99910-> aiming to 11.99913)
                // this is for ease out
                gravityVal = -(_externalForce.y - desiredExternalForce); //takes the last input frame, based on this, sums or rests to clamp gravity force acording to arc
                if (GameplayController.DEBUG.enableDebugLogs)
                {
                    Debug.Log("JumpU " + _currentJumpDuration + " JumpT: " + _currentJumpTimer + " " + gravityVal + " desiredExternalForce " + desiredExternalForce);
                }
            }
            else if (_externalForce.y <= 0)
            {
                // this is for ease in
                float desiredExternalForce =
                    CallEaseFunction(GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType,
                        CharacterMovement.EaseMode.In, _currentJumpTimer, 0, _character.CharacterInfo.physics.maxFreeFallSpeed, _currentJumpDuration);

                // the ease calculation takes the time into account, but we are falling at a fixed rate. We need to also take the last input frame into consideration
                if (_externalForce.y == 0)
                {
                    gravityVal = desiredExternalForce;
                }
                else
                {
                    gravityVal = (_externalForce.y - desiredExternalForce) * -1f;
                }

                if (GameplayController.DEBUG.enableDebugLogs)
                {
                    Debug.Log("JumpD " + _currentJumpDuration + " JumpT: " + _currentJumpTimer + " " + gravityVal + " " + desiredExternalForce);
                }
            }
        }

        return gravityVal;
    }

    /// <summary>
    /// Soft pushing between characters. It applies only when at least one of the two is grounded
    /// and neither is stunned, and the other is not this character's grab victim. Overlap is tested
    /// with this character's predicted position against the other's desired position. Moving into
    /// the other slows this character by a correction scaled by overlap and, when driven by input,
    /// pushes the other through its constant force. Standing still separates the two with a
    /// constant force.
    /// </summary>
    private void CheckPlayerPlayerCollision()
    {
        if (GameplayController.DEBUG.disablePlayersCollision)
        {
            return;
        }

        if (!_character.BehaviourState.IsStunned)
        {
            for (int i = 0, count = GameplayController.Instance.CharacterControllers.Count; i < count; i++)
            {
                BrawlerCharacter rhs = GameplayController.Instance.CharacterControllers[i].Character;
                if (rhs != null)
                {
                    if (rhs.Movement.State.IsCollidingBelow || State.IsCollidingBelow)
                    {
                        if (rhs != _character && !rhs.BehaviourState.IsStunned && rhs != _character.Controller.GrabVictim)
                        {
                            Vector3 lhsDispl = _velocity * GameplayController.InputDeltaTime;
                            Vector3 lhsNewPosition = _currentPosition + lhsDispl;

                            // Push width is the average of both push colliders' Z sizes, and the
                            // threshold is an eighth of it; e.g. sizes 1 and 1.4 give width 1.2
                            // and threshold 0.15.
                            float pushHalfWidth = (rhs.characterPushCollider.size.z + _character.characterPushCollider.size.z) / 2;
                            float playerSeparation = pushHalfWidth / 4f;
                            float deteriorationFactor = 1;
                            float treshHold = pushHalfWidth / 8f;
                            float relativeX = Mathf.Abs(rhs.Movement.DesiredPosition.x - lhsNewPosition.x);

                            // Only characters closer in X than the push width interact.
                            if (relativeX < pushHalfWidth)
                            {
                                // Pushing needs this character's feet inside the other's body
                                // band, or its top inside the other's upper band; otherwise it
                                // applies only when both stand on the same ground object.
                                if (!(lhsNewPosition.y > rhs.Movement.DesiredPosition.y && lhsNewPosition.y <= rhs.Movement.DesiredPosition.y + rhs.characterPushCollider.size.y - VERTICAL_PUSH_TRESHOLD) && !(lhsNewPosition.y + _character.characterPushCollider.size.y - VERTICAL_PUSH_TRESHOLD > rhs.Movement.DesiredPosition.y && lhsNewPosition.y + _character.characterPushCollider.size.y < GameplayController.Instance.CharacterControllers[i].Character.Movement.DesiredPosition.y + GameplayController.Instance.CharacterControllers[i].Character.characterPushCollider.size.y))
                                {
                                    if (!State.IsGrounded || !rhs.Movement.State.IsGrounded || State.GroundObject != rhs.Movement.State.GroundObject)
                                    {
                                        continue;
                                    }
                                }

                                float lhsTotalMov = _horizontalMovementInput + _momentumValueX;
                                //stop to move in the same direction

                                if (lhsTotalMov != 0f)
                                {
                                    // Moving toward the other character, or with zero X velocity,
                                    // counts as pushing.
                                    if ((_velocity.x >= 0f && rhs.Movement.CurrentPosition.x >= _currentPosition.x) ||
                                        (_velocity.x <= 0f && rhs.Movement.CurrentPosition.x <= _currentPosition.x))
                                    {
                                        // characters are pushing eachOther
                                        // we stop the current character and modify the self applied force to the other one
                                        deteriorationFactor = 1.0f - (relativeX / pushHalfWidth);

                                        // The correction grows as the two get closer: at an X gap
                                        // of half the width the factor is 0.5, which gives a
                                        // slowdown of 1.5.
                                        float displacementToApply = MAX_FORCE_DETERIORATION * deteriorationFactor;

                                        _velocity.x += displacementToApply * Mathf.Sign(lhsTotalMov) * -1;

                                        // If the slowdown reversed the direction, the velocity is
                                        // set to the correction amount in the move direction
                                        // instead, so this character still creeps forward rather
                                        // than bouncing back.
                                        if (Mathf.Sign(_velocity.x) != Mathf.Sign(lhsTotalMov)) //revert the movement
                                        {
                                            _velocity.x = displacementToApply * Mathf.Sign(lhsTotalMov);
                                        }

                                        // Assure that the displacement is always done when pushing the other character. no matter if pushed character is stuck on a wall or something
                                        if (Mathf.Sign(lhsTotalMov) != Mathf.Sign(displacementToApply))
                                        {
                                            // The correction is never negative here, so it is
                                            // flipped to match a leftward move.
                                            displacementToApply *= -1;
                                        }

                                        // Momentum-driven contact pushes this character back by
                                        // width minus threshold instead of moving the other;
                                        // input-driven contact moves the other character through
                                        // its constant force.
                                        if (_momentumValueX != 0f) //When doing momentum
                                        {
                                            _constantSelfAppliedForce.x += (pushHalfWidth - treshHold) * Mathf.Sign(lhsTotalMov) * -1f;
                                        }
                                        else if (_horizontalMovementInput != 0f)
                                        {
                                            rhs.Movement._constantSelfAppliedForce.x += displacementToApply;
                                        }
                                    }
                                }
                                else // just ensure that characters stay
                                {
                                    // Idle overlap: push away from the other by width minus
                                    // threshold, in the direction from the other to this
                                    // character, unless a constant force was already applied this
                                    // frame.
                                    if (_constantSelfAppliedForce.x == 0) // We have to check on horizontal input if we are not already applying a force, 
                                    {
                                        _constantSelfAppliedForce.x += (pushHalfWidth - treshHold) * Mathf.Sign(lhsNewPosition.x - rhs.Movement.DesiredPosition.x);
                                    }
                                    // If the separating force points toward the other character,
                                    // it is also added to that character's last-frame constant
                                    // force.
                                    if (_constantSelfAppliedForce.x >= 0f && rhs.Movement.CurrentPosition.x >= _currentPosition.x ||
                                        _constantSelfAppliedForce.x <= 0f && rhs.Movement.CurrentPosition.x <= _currentPosition.x)
                                    {
                                        rhs.Movement._constantSelfAppliedForceLastFrame.x += _constantSelfAppliedForce.x;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #region Collisions

    /// <summary>
    /// Keeps at least two rays per side and an odd vertical count, so one vertical ray falls on the
    /// centre. Rays are spread evenly from edge to edge, e.g. width 1 with a count of 4 becomes 5
    /// rays 0.25 apart.
    /// </summary>
    private void UpdateRaySpacing()
    {
        _physicsOptions.horizontalRayCount = Mathf.Clamp(_physicsOptions.horizontalRayCount, 2, int.MaxValue);
        _physicsOptions.verticalRayCount = Mathf.Clamp(_physicsOptions.verticalRayCount, 2, int.MaxValue);

        if (_physicsOptions.verticalRayCount % 2 == 0)
        {
            _physicsOptions.verticalRayCount++;
        }

        _verticalRaySpacing = (State.RayBottomRight.x - State.RayBottomLeft.x) / (_physicsOptions.verticalRayCount - 1);
        _horizontalRaySpacing = (State.RayTopLeft.y - State.RayBottomLeft.y) / (_physicsOptions.horizontalRayCount - 1);
    }
    
    /// <summary>
    /// Casts one unlimited ray down from the bottom centre, started stepHeight above it less the
    /// skin width, so ground slightly above the feet is still found. It records the slope angle and
    /// hit for the slope handling in HorizontalCollisions, skipping the collider ignored this
    /// frame.
    /// </summary>
    private void DetectGround(Vector3 velocity)
    {
        RaycastHit hit;
        LayerMask mask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;

        if (NordevexTools.Raycast(State.RayBottomCenter + Vector2.down * _physicsOptions.skinWidth + Vector2.up * _physicsOptions.stepHeight, Vector3.down, float.PositiveInfinity, mask, out hit, Color.grey))
        {
            if (ignoreColliderCollisionThisFrame == null || ignoreColliderCollisionThisFrame != hit.collider)
            {
                State.SlopeAngle = Vector2.Angle(hit.normal, Vector2.up);
                State.GroundRayConnected = true;
                State.GroundHitInfo = hit;
                State.GroundSlopeAngle = Vector2.Angle(hit.normal, Vector2.up);
            }
        }
    }

    /// <summary>
    /// False when not grounded or when no ground collider was recorded.
    /// </summary>
    public bool StandingOnLayer(int layer)
    {
        if (State.IsGrounded && State.GroundHitInfo.collider != null)
        {
            return State.GroundHitInfo.collider.gameObject.layer == layer;
        }

        return false;
    }

    /// <summary>
    /// Clips platform-carried horizontal movement against all ground layers, with rays cast from
    /// the bottom centre up the body. One-way style platforms are skipped when the character was
    /// airborne last frame. Unlike HorizontalCollisions it sets no collision flags or normals.
    /// </summary>
    protected void HorizontalCollisionMovingPlatform(ref Vector3 velocity)
    {
        float directionX = Mathf.Sign(velocity.x);
        float rayLength = State.HorizontalRaySize + Mathf.Abs(velocity.x);

        for (int i = 0; i < _physicsOptions.horizontalRayCount; i++)
        {
            // Origins sit on the bottom centre, nudged by skin width against the move direction
            // and stepping up by the ray spacing. The ray covers the state's horizontal ray size
            // plus the move, so a hit at distance d leaves d minus the ray size; e.g. ray size 0.5
            // and a hit at 0.6 allow 0.1.
            Vector3 rayOrigin = State.RayBottomCenter + (directionX == -1 ? Vector2.right : Vector2.left) * _physicsOptions.skinWidth + Vector2.up * _horizontalRaySpacing * i;
            RaycastHit hit;

            if (NordevexTools.Raycast(rayOrigin, Vector3.right * directionX, rayLength,GameplayController.GAMEPLAY_CONFIG.groundLayerMask, out hit, Color.blue))
            {
                if (ignoreColliderCollisionThisFrame == null || ignoreColliderCollisionThisFrame != hit.collider)
                {
                    // A zero-distance hit means the ray began inside a collider; it is skipped
                    // rather than stopping motion.
                    if (hit.distance == 0)
                    {
                        continue;
                    }

                    int layer = hit.collider.gameObject.layer;

                    if (!State.WasGroundedLastFrame && (GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask.ContainsLayer(layer) || GameplayController.GAMEPLAY_CONFIG.trueOneWayPlatformMask.ContainsLayer(layer) || GameplayController.GAMEPLAY_CONFIG.threeWayPlatformMask.ContainsLayer(layer)))
                    {
                        continue;
                    }

                    velocity.x = (hit.distance - State.HorizontalRaySize) * directionX;

                    if (Mathf.Abs(velocity.x) < SMALL_VALUE)
                    {
                        velocity.x = 0; // percision error because 0.000001f isnt 0
                    }

                    // Shortening the ray keeps later rays from replacing a closer hit with a
                    // farther one.
                    rayLength = hit.distance;

                    // While climbing a slope, Y is recomputed from the clipped X so the character
                    // stays on the slope surface.
                    if (State.IsClimbingSlope)
                    {
                        velocity.y = Mathf.Tan(State.SlopeAngle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                    }
                }
            }
        }
    }
    //horizontal collisions checks for stepHeight, slopes and environment. 2 raycasting, 1. for slopes and small steps, 2. for walls and environment
    private void HorizontalCollisions(ref Vector3 velocity)
    {
        float directionX = Mathf.Sign(velocity.x);
        float rayLength = State.HorizontalRaySize + Mathf.Abs(velocity.x);
        horizontalCollisionNormal = null;
        // Unclipped copy kept so that a descent applied below can be undone if the lowest ray
        // meets an upward slope.
        Vector3 physicsVelocity = velocity;

        // Descending applies when the character stands on a walkable slope whose normal leans in
        // the move direction and the ground lies within the drop for this move; the move is then
        // bent down the slope.
        if (State.GroundRayConnected && !State.IsClimbingSlope && State.GroundSlopeAngle > 0f && State.GroundSlopeAngle <= _physicsOptions.maxSlopeAngle)
        {
            if (Mathf.Sign(State.GroundHitInfo.normal.x) == directionX)
            {
                // distance is the gap from the feet to the ground, since the probe started
                // stepHeight up. horizontalSlopeDist is how far the slope falls over this X move,
                // e.g. 30° with a move of 0.2 gives 0.115.
                float distance = State.GroundHitInfo.distance - _physicsOptions.stepHeight;
                float horizontalSlopeDist = Mathf.Tan(State.GroundSlopeAngle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x);
                if (distance < horizontalSlopeDist || Mathf.Abs(horizontalSlopeDist - distance) <= SMALL_VALUE)
                {
                    if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement)
                    {
                        Debug.DrawLine(State.RayBottomCenter, State.RayBottomCenter + Vector2.right * velocity.x, Color.black);
                    }
                    DescendSlope(ref velocity);
                    if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement)
                    {
                        Debug.DrawLine(State.RayBottomCenter, (Vector3)State.RayBottomCenter + velocity, Color.black);
                    }
                }
            }
        }
        // Sideways casts ignore one-way and three-way platforms; true one-way platforms still
        // block sideways here.
        LayerMask mask = ((GameplayController.GAMEPLAY_CONFIG.groundLayerMask & ~GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask) & ~GameplayController.GAMEPLAY_CONFIG.threeWayPlatformMask);

        for (int i = 0; i < _physicsOptions.horizontalRayCount; i++)
        {
            Vector3 rayOrigin = State.RayBottomCenter + (directionX == -1 ? Vector2.right : Vector2.left) * _physicsOptions.skinWidth + Vector2.up * _horizontalRaySpacing * i;
            
            RaycastHit hit;
            if (NordevexTools.Raycast(rayOrigin, Vector3.right * directionX, rayLength, mask, out hit, Color.blue))
            {
                if (ignoreColliderCollisionThisFrame == null || ignoreColliderCollisionThisFrame != hit.collider)
                {
                    if (hit.distance == 0)
                    {
                        continue;
                    }

                    float slopeAngle = Vector2.Angle(hit.normal, Vector2.up);

                    // Only the lowest ray can start a climb, and a descent applied earlier this
                    // frame is undone first.
                    if (i == 0 && slopeAngle <= _physicsOptions.maxSlopeAngle)
                    {
                        if (State.IsDescendingSlope)
                        {
                            State.IsDescendingSlope = false;
                            velocity = physicsVelocity;
                        }

                        if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement)
                        {
                            Debug.DrawLine(State.RayBottomCenter, State.RayBottomCenter + Vector2.right * velocity.x, Color.black);
                        }

                        // The character first moves to the foot of the slope, climbs with the rest
                        // of the move, then adds that gap back, so the part of X that reaches the
                        // slope foot is not bent upward.
                        float distanceToSlopeStart = hit.distance;
                        float horizontalSlopeDist = _physicsOptions.skinWidth / Mathf.Tan(slopeAngle * Mathf.Deg2Rad);
                        distanceToSlopeStart -= horizontalSlopeDist;
                        if (distanceToSlopeStart < 0)
                        {
                            distanceToSlopeStart = 0;
                        }

                        float distance = distanceToSlopeStart - _physicsOptions.skinWidth;

                        if (Mathf.Abs(velocity.x) >= distance)
                        {
                            velocity.x -= distance * directionX;
                            ClimbSlope(ref velocity, slopeAngle, hit.collider);
                            velocity.x += distance * directionX;

                            if (GameplayController.DEBUG.enabled && GameplayController.DEBUG.characterMovement)
                            {
                                Debug.DrawLine(State.RayBottomCenter, (Vector3)State.RayBottomCenter + velocity, Color.green);
                            }
                        }
                    }

                    // An obstacle whose top is below stepHeight above the feet is stepped over
                    // when grounded last frame and the ray is within stepHeight of the last ground
                    // point.
                    if (hit.collider.bounds.max.y < State.RayBottomCenter.y + _physicsOptions.stepHeight && State.WasGroundedLastFrame)
                    {
                        float distanceFromGrounded = rayOrigin.y - State.GroundHitInfo.point.y;
                        if (distanceFromGrounded <= _physicsOptions.stepHeight)
                        {
                            continue; //No obstacle greater than step height. Skips it
                        }
                    }


                    // Surfaces steeper than maxSlopeAngle, or with an upward normal, block. The
                    // move is cut to the hit, the flag for the move side is set, and the normal is
                    // kept for bouncing.
                    if (slopeAngle == 0 || slopeAngle > _physicsOptions.maxSlopeAngle)
                    {
                        velocity.x = (hit.distance - State.HorizontalRaySize) * directionX;

                        if (Mathf.Abs(velocity.x) < SMALL_VALUE)
                        {
                            velocity.x = 0; // percision error because 0.000001f isnt 0
                        }

                        rayLength = hit.distance;

                        if (State.IsClimbingSlope)
                        {
                            velocity.y = Mathf.Tan(State.SlopeAngle * Mathf.Deg2Rad) * Mathf.Abs(velocity.x); // percision error
                        }

                        State.IsCollidingLeft = directionX == -1;
                        State.IsCollidingRight = directionX == 1;

                        horizontalCollisionNormal = hit.normal;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hard limit of 15 units of velocity for vertical raycasting
    /// </summary>
    /// <param name="velocity"></param>
    protected void DownCollisionMovingPlatform(ref Vector3 velocity)
    {
        // The ray starts stepHeight above the feet, at the position after this frame's X move. It
        // reaches the downward move plus the skin, plus another stepHeight when grounded last
        // frame. The platform's own collider is ignored, because its motion is what is being
        // applied.
        float rayLength = Mathf.Abs(velocity.y) + (State.WasGroundedLastFrame ? 2f : 1f) * _physicsOptions.stepHeight + _physicsOptions.skinWidth;
        Vector2 rayOriginCenter = State.RayBottomCenter + Vector2.up * _physicsOptions.stepHeight + Vector2.right * velocity.x;
        Vector2 rayOriginLeft = State.RayBottomLeft + Vector2.up * _physicsOptions.stepHeight + Vector2.right * velocity.x;
        Vector2 rayOriginRight = State.RayBottomRight + Vector2.up * _physicsOptions.stepHeight + Vector2.right * velocity.x;
        RaycastHit hit;
        LayerMask mask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;

        if (ignoreOneWayPlatformThisFrame)
        {
            mask = (mask & ~GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask);
        }


        bool rayFound = false;

        if (NordevexTools.Raycast(rayOriginCenter, Vector2.down, rayLength, mask, out hit, Color.blue))
        {
            rayFound = true;
        }

        if (!ignoreDownCollisionThisFrame)
        {
            if (rayFound)
            {
                if (ignoreColliderCollisionThisFrame == null || hit.collider != ignoreColliderCollisionThisFrame)
                {
                    if (hit.collider != State.MovingPlatform.Collider)
                    {
                        // Moves down exactly to the hit, allowing for the raised origin and the
                        // skin, e.g. stepHeight 0.3, skin 0.02 and a hit at 0.5 give -0.18.
                        velocity.y = -1f * (hit.distance - _physicsOptions.stepHeight - _physicsOptions.skinWidth);

                        if (Mathf.Abs(velocity.y) < SMALL_VALUE)
                        {
                            velocity.y = 0; // percision error because 0.000001f isnt 0
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hard limit of 15 units of velocity for vertical raycasting
    /// </summary>
    /// <param name="velocity"></param>
    public void DownCollisions(ref Vector3 velocity)
    {
        // Ray length covers the downward move plus skin, plus stepHeight for the raised origin,
        // plus another stepHeight when grounded last frame so the character sticks to ground
        // dropping away beneath it. Example with move -0.1, step 0.3 and skin 0.02: 0.72 when
        // grounded, 0.42 otherwise.
        float rayLength = Mathf.Abs(velocity.y) + (State.WasGroundedLastFrame ? 2f : 1f) * _physicsOptions.stepHeight + _physicsOptions.skinWidth;
        verticalCollisionNormal = null;
        Vector2 rayOriginCenter = State.RayBottomCenter + Vector2.up * _physicsOptions.stepHeight + Vector2.right * velocity.x;
        Vector2 rayOriginLeft = State.RayBottomLeft + Vector2.up * _physicsOptions.stepHeight + Vector2.right * velocity.x;
        Vector2 rayOriginRight = State.RayBottomRight + Vector2.up * _physicsOptions.stepHeight + Vector2.right * velocity.x;
        RaycastHit hit;
        LayerMask mask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;

        if (ignoreOneWayPlatformThisFrame)
        {
            mask = (mask & ~GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask);
        }

        bool rayFound = false;

        // Only the centre ray decides grounding; the left and right origins are used further down
        // only to find platform edges.
        if (NordevexTools.Raycast(rayOriginCenter, Vector2.down, rayLength, mask, out hit, Color.blue))
        {
            rayFound = true;
        }

        if (!ignoreDownCollisionThisFrame)
        {
            if (rayFound)
            {
                if (ignoreColliderCollisionThisFrame == null || hit.collider != ignoreColliderCollisionThisFrame)
                {
                    // Snaps to the hit; a hit closer than stepHeight plus skin gives a positive Y,
                    // which lifts the character onto a step.
                    velocity.y = -1f * (hit.distance - _physicsOptions.stepHeight - _physicsOptions.skinWidth);

                    if (Mathf.Abs(velocity.y) < SMALL_VALUE)
                    {
                        velocity.y = 0; // percision error because 0.000001f isnt 0
                    }

                    State.IsCollidingBelow = true;
                    State.GroundObject = hit.collider.gameObject;
                    State.LastGroundObject = State.GroundObject; // this is important to floating platform landing moves detection
                    verticalCollisionNormal = hit.normal;
                }
            }
        }

        // A root-motion move that may not leave the platform keeps the character on the last
        // ground object. This applies when it was grounded, is not moving up, and that object is
        // still active with an enabled collider.
        if (_character.CurrentMove.Move && _character.CurrentMove.Move.applyRootMotion && !_character.CurrentMove.Move.allowFallOffPlatform && _character.CurrentMove.Move.allowRootMotionAtPlatformEdge && State.WasGroundedLastFrame && !State.IsCollidingBelow && _externalForce.y <= 0 && State.LastGroundObject.activeInHierarchy)
        {
            Collider c = State.LastGroundObject.GetComponent<Collider>();

            if (c && c.enabled)
            {
                velocity.y = 0;
                State.IsCollidingBelow = true;
                State.GroundObject = State.LastGroundObject;
            }
        }

        // Edge probes: a side whose ray misses, or hits only the ignored collider, marks that edge
        // and records the ground collider as the edge platform.
        if (State.IsCollidingBelow)
        {
            LayerMask mask2 = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;

            if (ignoreOneWayPlatformThisFrame)
            {
                mask2 = (mask2 & ~GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask);
            }

            if (NordevexTools.Raycast(rayOriginLeft, Vector2.down, rayLength, mask2, out hit, Color.blue)
                && (ignoreColliderCollisionThisFrame == null || hit.collider != ignoreColliderCollisionThisFrame))
            {
                State.OnPlatformEdgeLeft = false;
            }
            else
            {
                currentPlatformCollider = State.GroundObject.GetComponent<Collider>();
                State.OnPlatformEdgeLeft = true;
            }

            if (NordevexTools.Raycast(rayOriginRight, Vector2.down, rayLength, mask2, out hit, Color.blue)
                && (ignoreColliderCollisionThisFrame == null || hit.collider != ignoreColliderCollisionThisFrame))
            {
                State.OnPlatformEdgeRight = false;
            }
            else
            {
                currentPlatformCollider = State.GroundObject.GetComponent<Collider>();
                State.OnPlatformEdgeRight = true;
            }
        }
        else
        {
            ResetEdgeBalance();
        }
    }

    public void ApplyDI(Vector3 diDirection)
    {
        // Directional influence turns the current external force toward the stick direction and
        // writes the result as the last hit's knockback. The turn is 18·(sin θ·|di|)² degrees,
        // where θ is the rotation from force to stick, so full perpendicular input turns it 18°
        // and parallel input does not turn it. The sign of the cross product's z picks the side.
        float kbReductionMultiplier = Vector3.Dot(diDirection, _character.Controller.LastHitData.knockback);
        Quaternion rot = Quaternion.FromToRotation(_externalForce, diDirection);
        float angleRot = rot.eulerAngles.z;
        float forceMultiplier = Mathf.Sin(angleRot * Mathf.Deg2Rad) * Mathf.Sqrt((diDirection.x * diDirection.x + diDirection.y * diDirection.y));
        float rotVal = forceMultiplier * forceMultiplier * 18f;
        float lhsRightOrLeft = Mathf.Sign(Vector3.Cross(_externalForce, diDirection).z);
        _character.Controller.LastHitData.knockback = Quaternion.Euler(0, 0, lhsRightOrLeft * rotVal) * _externalForce;
    }

    protected void UpCollisionMovingPlatform(ref Vector3 velocity)
    {
        // Same ceiling test as UpCollisions for platform-carried movement, but it does not set the
        // colliding-above flag.
        float rayLength = Mathf.Abs(velocity.y) + _physicsOptions.skinWidth;

        RaycastHit hit;
        LayerMask mask = ((GameplayController.GAMEPLAY_CONFIG.groundLayerMask & ~GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask) & ~GameplayController.GAMEPLAY_CONFIG.trueOneWayPlatformMask) & ~GameplayController.GAMEPLAY_CONFIG.threeWayPlatformMask;

        for (int i = 0; i < _physicsOptions.verticalRayCount; i++)
        {
            Vector2 rayOrigin = State.RayTopLeft + Vector2.right * _verticalRaySpacing * i + Vector2.right * velocity.x;

            if (NordevexTools.Raycast(rayOrigin, Vector2.up, rayLength, mask, out hit, Color.blue))
            {
                if (ignoreColliderCollisionThisFrame == null || hit.collider != ignoreColliderCollisionThisFrame)
                {
                    velocity.y = hit.distance - _physicsOptions.skinWidth;
                    if (Mathf.Abs(velocity.y) < SMALL_VALUE)
                    {
                        velocity.y = 0; // percision error because 0.000001f isnt 0
                    }
                    rayLength = hit.distance;
                    if (State.IsClimbingSlope)
                    {
                        velocity.x = velocity.y / Mathf.Tan(State.SlopeAngle * Mathf.Deg2Rad) * Mathf.Sign(velocity.x);
                    }
                }
            }
        }
    }
    private void UpCollisions(ref Vector3 velocity)
    {
        // Casts a row of rays up from the top edge, shifted by this frame's X move, against solid
        // ground only, so jumps pass up through every platform kind. The closest hit caps the
        // upward move and marks a ceiling contact, which ResetState later uses to zero upward
        // force.
        float rayLength = Mathf.Abs(velocity.y) + _physicsOptions.skinWidth;

        RaycastHit hit;
        LayerMask mask = ((GameplayController.GAMEPLAY_CONFIG.groundLayerMask & ~GameplayController.GAMEPLAY_CONFIG.oneWayPlatformMask) & ~GameplayController.GAMEPLAY_CONFIG.trueOneWayPlatformMask) & ~GameplayController.GAMEPLAY_CONFIG.threeWayPlatformMask;

        for (int i = 0; i < _physicsOptions.verticalRayCount; i++)
        {
            Vector2 rayOrigin = State.RayTopLeft + Vector2.right * _verticalRaySpacing * i + Vector2.right * velocity.x;

            if (NordevexTools.Raycast(rayOrigin, Vector2.up, rayLength, mask, out hit, Color.blue))
            {
                if (ignoreColliderCollisionThisFrame == null || hit.collider != ignoreColliderCollisionThisFrame)
                {
                    velocity.y = hit.distance - _physicsOptions.skinWidth;
                    if (Mathf.Abs(velocity.y) < SMALL_VALUE)
                    {
                        velocity.y = 0; // percision error because 0.000001f isnt 0
                    }
                    rayLength = hit.distance;
                    if (State.IsClimbingSlope)
                    {
                        // On a slope, X is shortened to match the capped Y so the move stays along
                        // the slope.
                        velocity.x = velocity.y / Mathf.Tan(State.SlopeAngle * Mathf.Deg2Rad) * Mathf.Sign(velocity.x);
                    }

                    State.IsCollidingAbove = true;
                }
            }
        }
    }

    /// <summary>
    /// Turns the horizontal move into a move of the same length along the slope, e.g. 0.2 at 30°
    /// becomes X 0.173 and Y 0.1. It is skipped when the character already rises faster than the
    /// slope would lift it, as during a jump.
    /// </summary>
    private void ClimbSlope(ref Vector3 velocity, float slopeAngle, Collider hitCollider)
    {
        Vector3 tempVelocity = velocity;

        float moveDistance = Mathf.Abs(velocity.x);
        float climbVelocityY = Mathf.Sin(slopeAngle * Mathf.Deg2Rad) * moveDistance;
        float climbVelocityX = Mathf.Cos(slopeAngle * Mathf.Deg2Rad) * moveDistance * Mathf.Sign(velocity.x);

        if (velocity.y <= climbVelocityY)
        {
            velocity.x = climbVelocityX;
            velocity.y = climbVelocityY;
            State.IsCollidingBelow = true;
            State.GroundObject = hitCollider.gameObject;
            State.SlopeAngle = slopeAngle;
            State.IsClimbingSlope = true;
        }
    }

    /// <summary>
    /// Bends the move down a walkable slope: X becomes cos·move, and sin·move is taken off Y so the
    /// feet stay on the surface; the ground object is marked as below.
    /// </summary>
    private void DescendSlope(ref Vector3 velocity)
    {
        float moveDistance = Mathf.Abs(velocity.x);
        float descendVelocityY = Mathf.Sin(State.GroundSlopeAngle * Mathf.Deg2Rad) * moveDistance;

        velocity.x = Mathf.Cos(State.GroundSlopeAngle * Mathf.Deg2Rad) * moveDistance * Mathf.Sign(velocity.x);
        velocity.y -= descendVelocityY;

        State.IsDescendingSlope = true;
        State.SlopeAngle = State.GroundSlopeAngle;
        State.GroundObject = State.GroundHitInfo.collider.gameObject;
        State.IsCollidingBelow = true;
    }

    #endregion

    /// <summary>
    /// Reduces a grounded slide so it stops before the platform edge, lowering the force in steps
    /// of 0.5 and using GetSlideDistanceFor as the prediction. It is skipped with no horizontal
    /// force, with movement input last frame, or for launcher-strength knockback while stunned. The
    /// target is the edge in the force direction, moved inward by half the bottom ray span.
    /// </summary>
    public void PreventFallOffPlatform()
    {
        if (ExternalForces.x == 0)
        {
            return;
        }

        if (HorizontalMovementInputDRAW != 0)
        {
            return;
        }
        if (_character.BehaviourState.IsStunned && _character.Controller.LastHitData.knockbackMagnitude >= GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit)
        {
            return;
        }

        if (State.IsGrounded && State.GroundObject != null)
        {
            Collider c = State.GroundObject.GetComponent<Collider>();
            if (c != null)
            {
                float targetX = 0;
                if (ExternalForces.x > 0)
                {
                    targetX = c.bounds.max.x;
                }
                else
                {
                    targetX = c.bounds.min.x;
                }
                float halfSize = Mathf.Abs(State.RayBottomRight.x - State.RayBottomLeft.x) / 2f; //hard to explain, but uses the raycast extent to avoid firstframe problems (?)


                targetX += halfSize * (ExternalForces.x > 0 ? -1 : 1);

                float relativeX = Mathf.Abs(targetX - _currentPosition.x);
                float extForceX = Mathf.Abs(ExternalForces.x);
                float initialForceX = extForceX;
                float slideDist = GetSlideDistanceFor(extForceX);

                if (slideDist > relativeX)
                {
                    float newForce = extForceX;
                    // Lowers the force until the predicted slide fits, and stops early if a lower
                    // force would predict a longer slide.
                    while (slideDist > relativeX || newForce < 0)
                    {
                        newForce -= 0.5f;
                        float newSlideDist = GetSlideDistanceFor(newForce);
                        if (newSlideDist > slideDist)
                        {
                            break;
                        }
                        else
                        {
                            slideDist = newSlideDist;
                        }
                    }

                    _externalForce = _externalForce.SetX(newForce * Mathf.Sign(ExternalForces.x));
                }
            }
        }
    }

    /// <summary>
    /// Sums the distance per frame while ground friction removes dt·friction of speed each frame,
    /// until the speed would reach zero. Example with force 6, friction 16 and dt 0.125: 2 is lost
    /// per frame over 3 frames, giving 0.125 × (6 + 4 + 2) = 1.5.
    /// </summary>
    private float GetSlideDistanceFor(float force)
    {
        float slideDist = 0;
        int timeToStopCompletely = (int)(Mathf.Abs(force) / (GameplayController.InputDeltaTime * _character.CharacterInfo.physics.frictionOnGround));
        for (int i = 0; i < timeToStopCompletely; i++)
        {
            slideDist += GameplayController.InputDeltaTime * (Mathf.Abs(force) - Mathf.Abs(GameplayController.InputDeltaTime * _character.CharacterInfo.physics.frictionOnGround * i));
        }

        return slideDist;
    }

    /// <summary>
    /// Decides what a stunned character does on impact. It triggers on a ceiling, wall or landing
    /// contact while stunned, or on a ground slam, which means already grounded with downward force
    /// below the threshold. The surface normal is chosen from the axis where collision removed more
    /// velocity. Near head-on contacts become a soft landing, a light bounce or a full bounce,
    /// depending on force; grazing contacts become a landing.
    /// </summary>
    private void CheckBounce(Vector3 tmpVelocity)
    {
        bool canBounceBecauseOfForces = (((State.IsCollidingAbove || (State.IsCollidingBelow && !State.WasGroundedLastFrame)) || (State.IsCollidingLeft || State.IsCollidingRight)) && _character.BehaviourState.IsStunned);
        bool canBounceBecauseOfGroundSlam = State.IsCollidingBelow && ((State.WasGroundedLastFrame && _character.BehaviourState.IsStunned && _externalForce.y < groundSlamTreshold));

        if (canBounceBecauseOfForces)
        {
            _character.StopKnockBackParticles();
        }

        if (canBounceBecauseOfForces || canBounceBecauseOfGroundSlam)
        {
            if (GameplayController.Instance.IsFrozen(_character)) return;
            // The normal determines our bounce reflection direction
            // we use the net velocity to determine our reflection normal on x or y
            // Then we calculate the reflection and clamp it in case of having min bounce.
            Vector3? reflectionNormal = null;

            // The axis whose velocity changed most in collision picks its normal first, falling
            // back to the other; e.g. X dropping from 8 to 0 while Y barely changed means a wall.
            if (Math.Abs(tmpVelocity.x - _velocity.x) > Math.Abs(tmpVelocity.y - _velocity.y))
            {
                reflectionNormal = horizontalCollisionNormal ?? verticalCollisionNormal;
            }
            else
            {
                reflectionNormal = verticalCollisionNormal ?? horizontalCollisionNormal;
            }

            if (reflectionNormal != null)
            {
                Vector3 bounceVelocity = Vector3.Reflect(_externalForce, reflectionNormal.Value);

                bounceVelocity *= BounceMultiplier;

                // angleDiff is near 0 for a head-on rebound and near 180 when the force only
                // grazes the surface; contacts above 170° skip the bounce and are handled as a
                // landing.
                float angleDiff = Vector3.Angle(_externalForce, -bounceVelocity);

                //bounce on air, because if its not grounded, like flying aBlast, the wall collision reflection is weirdly clipping
                if (angleDiff <= 170)
                {
                    if (_externalForce.magnitude <= GameplayController.GAMEPLAY_CONFIG.bounceOptions.minimumBounceForce)
                    {
                        // the explosion push isnt too much, we play a soft land to standup (IF IT HURT FALULING and wasnt a ledgeSplat)
                        if (!State.IsBouncing && State.IsGrounded && !canBounceBecauseOfGroundSlam)
                        {
                            // Pelvis orientation measured from world right and mapped to 0–360, so
                            // values above 180 mean the pelvis up axis points downward.
                            float angle = Vector3.Angle(new Vector3(_character.charPelvis.up.x, _character.charPelvis.up.y, 0), Vector3.right);
                            if (_character.charPelvis.position.y + _character.charPelvis.up.y < _character.charPelvis.position.y)
                            {
                                angle = 360 - angle;
                            }

                            // Under half the minimum bounce force the character just lands softly;
                            // otherwise the pelvis quadrant picks a light-bounce direction.
                            if (_externalForce.magnitude < (GameplayController.GAMEPLAY_CONFIG.bounceOptions.minimumBounceForce / 2f))
                            {
                                if (_character.CurrentBasicMove != _character.MovesHelper.BasicMoves.bm_landingSoft && _character.CurrentBasicMove != _character.MovesHelper.BasicMoves.bm_landingHeavy)
                                {
                                    _character.MovesHelper.LandSoft_Start();
                                }
                                State.IsBouncing = false;
                            }
                            else
                            {
                                int directionIndex = 4;
                                bool charFlip = false;
                                // 90° sectors centred on up (1), down (2), left (3) and right (4);
                                // sectors 1 and 3 flip the character.
                                if (angle >= 45 && angle <= 135)
                                {
                                    directionIndex = 1;
                                    charFlip = true;
                                }
                                else if (angle >= 225 && angle <= 315)
                                {
                                    directionIndex = 2;
                                }
                                else if (angle >= 135 && angle <= 225)
                                {
                                    directionIndex = 3;
                                    charFlip = true;
                                }
                                else
                                {
                                    directionIndex = 4;
                                }

                                // Half a second or more of stun left plays the light bounce and
                                // blocks teching; less stun stands the character up.
                                if (_character.Controller.StunTime >= 0.5f)
                                {
                                    _character.Controller.BlockoutTeching(); //so we avoid to exit the stun no matter what
                                    _character.MovesHelper.Bounce_Light_Start(_character.MovesHelper.BasicMoves.bm_bounceLight, directionIndex, charFlip);
                                    if (GameplayController.GAMEPLAY_CONFIG.bounceOptions.shakeCamOnBounce)
                                    {
                                        GameplayController.Instance.ShakeCamera(new Vector2(_externalForce.x, _externalForce.y), true);
                                    }
                                    Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(_currentPosition + (tmpVelocity * GameplayController.InputDeltaTime), GameplayController.GAMEPLAY_CONFIG.bounceOptions.bounceParticles, false, GameplayController.GAMEPLAY_CONFIG.bounceOptions.bounceParticles.angleOffset);
                                }
                                else
                                {
                                    bool turnRequired = _character.MovesHelper.NeedsTurning();
                                    _character.MovesHelper.StandUp_Start(!charFlip, turnRequired);
                                }
                            }
                        }

                        // The horizontal slide cap scales with the force:
                        // maxHorizontalSlideForce·|x|/launcherForceLimit. For example, limit 20,
                        // maximum slide 10 and x 8 give a cap of 4, so x becomes 4.
                        float forceMagnitudePercent = Mathf.Abs(_externalForce.x) / GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit;

                        float maxHorSlideForce = GameplayController.GAMEPLAY_CONFIG.hitOptions.maxHorizontalSlideForce * forceMagnitudePercent;
                        if (maxHorSlideForce < Mathf.Abs(_externalForce.x))
                        {
                            _externalForce.x = maxHorSlideForce * Math.Sign(_externalForce.x);
                        }

                        bounceCount++;
                    }
                    else
                    {
                        if (!GameplayController.GAMEPLAY_CONFIG.bounceOptions.bounceHitBoxes)
                        {
                            _character.SetInvincibleState(true); // need this because we bounce INSIDE THE OTHER HITBOX.(we exited and looped the reaction)
                        }

                        float forceMagnitudePercent = Mathf.Abs(bounceVelocity.x) / GameplayController.GAMEPLAY_CONFIG.hitOptions.launcherForceLimit;

                        float maxHorSlideForce = GameplayController.GAMEPLAY_CONFIG.hitOptions.maxHorizontalSlideForce * forceMagnitudePercent;
                        if (maxHorSlideForce < Mathf.Abs(bounceVelocity.x))
                        {
                            bounceVelocity.x = Mathf.Sign(bounceVelocity.x) * maxHorSlideForce;
                        }

                        ResetMomentum();
                        bounceCount++;
                        Vector3 bounceOffset = GetBouncePositionOffset(reflectionNormal);

                        // A true ground slam on a character that was not stunned last frame only
                        // redirects its knockback. Otherwise the pelvis angle picks the back or
                        // belly bounce, with air time taken from the bounce's vertical speed.
                        if (!canBounceBecauseOfGroundSlam || _character.BehaviourState.WasStunnedLastFrame)
                        {
                            float angle = Vector3.Angle(new Vector3(_character.charPelvis.up.x, _character.charPelvis.up.y, 0), Vector3.right);
                            if (_character.charPelvis.position.y + _character.charPelvis.up.y < _character.charPelvis.position.y)
                            {
                                angle = 360 - angle;
                            }
                            _character.Controller.BlockoutTeching(); //so we avoid to exit the stun no matter what

                            if (angle >= 0 && angle <= 180)
                            {
                                _character.MovesHelper.Bounce_Start(_character.MovesHelper.BasicMoves.bm_bounceOnBack, 1, bounceVelocity, GetPossibleAirTime(bounceVelocity.y), 1.2f);
                            }
                            else
                            {
                                _character.MovesHelper.Bounce_Start(_character.MovesHelper.BasicMoves.bm_bounceOnBelly, 1, bounceVelocity, GetPossibleAirTime(bounceVelocity.y), 1.2f);
                            }
                            Singleton<ParticleEffectsHelper>.Instance.PlayParticleEffect(_currentPosition + (tmpVelocity * GameplayController.InputDeltaTime), GameplayController.GAMEPLAY_CONFIG.bounceOptions.bounceParticlesHeavy, false, GameplayController.GAMEPLAY_CONFIG.bounceOptions.bounceParticlesHeavy.angleOffset);
                        }
                        else
                        {
                            _character.MovesHelper.SetBounceReflectionOnFaceDownKnockback(bounceVelocity);
                        }
                        if (GameplayController.GAMEPLAY_CONFIG.bounceOptions.shakeCamOnBounce)
                        {
                            GameplayController.Instance.ShakeCamera(new Vector2(_externalForce.x, _externalForce.y), true);
                        }
                        _externalForce = Vector3.zero; // to avoid movement while creating bounce animation , needs this or it will loop back to the other position
                    }
                }
                else
                {

                    // Grazing contact: a hurt-falling character either lies down, on the side
                    // chosen by the pelvis angle, while stun remains, or lands softly; then any
                    // sliding force is trimmed so the slide stops on the platform.
                    if (_character.MovesHelper.HurtFalling) // To avoid infinite falls
                    {
                        if (_character.Controller.StunTime > 0f) //If blast we move to behaviours
                        {
                            float angle = Vector3.Angle(new Vector3(_character.charPelvis.up.x, _character.charPelvis.up.y, 0), Vector3.right);
                            if (_character.charPelvis.position.y + _character.charPelvis.up.y < _character.charPelvis.position.y)
                            {
                                angle = 360 - angle;
                            }
                            _character.MovesHelper.LayingOnGround_Start(angle > 180 && angle < 360);
                        }
                        else // Falled from a platform after KB
                        {
                            if (_character.CurrentBasicMove != _character.MovesHelper.BasicMoves.bm_landingSoft && _character.CurrentBasicMove != _character.MovesHelper.BasicMoves.bm_landingHeavy)
                            {
                                _character.MovesHelper.LandSoft_Start();
                            }
                        }
                    }

                    PreventFallOffPlatform(); // consider the lpatform effect
                }
            }
        }
    }

    /// <summary>
    /// Offset on the collider box toward the contact for a normal. A ceiling (normal mostly down)
    /// gives points along the top edge, a floor points along the bottom edge, and a wall the left
    /// or right side. The position along that edge follows smoothstep, m²(3 - 2m), of the normal's
    /// angle over 180.
    /// </summary>
    private Vector3 GetBouncePositionOffset(Vector3? bounceSurfaceNormal)
    {
        float dotNormalDown = Vector3.Dot(bounceSurfaceNormal.Value, Vector3.down);
        float crossNormalDownZ = Vector3.Cross(bounceSurfaceNormal.Value, Vector3.down).z;
        Vector3 actualDisplacement = Vector3.zero;
        if (Mathf.Abs(dotNormalDown) >= 0.5f)
        {
            float angleDiff = Mathf.DeltaAngle(Quaternion.FromToRotation(bounceSurfaceNormal.Value, Vector3.up).eulerAngles.z, 0);

            if (dotNormalDown > 0.5f)
            {
                float magnitude = angleDiff / 180f;
                actualDisplacement = new Vector3(Mathf.Lerp(-BoxCollider.bounds.size.x / 2f, BoxCollider.bounds.size.x / 2f, (magnitude * magnitude * (3f - 2f * magnitude))), BoxCollider.bounds.size.y, 0);
            }
            else
            {
                float magnitude = -angleDiff / 180f;
                actualDisplacement = new Vector3(Mathf.Lerp(-BoxCollider.bounds.size.x / 2f, BoxCollider.bounds.size.x / 2f, (magnitude * magnitude * (3f - 2f * magnitude))), 0, 0);
            }
        }
        else
        {
            float angleDiff = Mathf.DeltaAngle(Quaternion.FromToRotation(bounceSurfaceNormal.Value, Vector3.up).eulerAngles.z, 0);
            if (crossNormalDownZ > 0f)
            {
                float magnitude = angleDiff / 180f;
                actualDisplacement = new Vector3(BoxCollider.bounds.size.x / 2f, Mathf.Lerp(0, BoxCollider.bounds.size.y, (magnitude * magnitude * (3f - 2f * magnitude))), 0);
            }
            else
            {
                float magnitude = -angleDiff / 180f;
                actualDisplacement = new Vector3(-BoxCollider.bounds.size.x / 2f, Mathf.Lerp(0, BoxCollider.bounds.size.y, (magnitude * magnitude * (3f - 2f * magnitude))), 0);
            }
        }

        return actualDisplacement;
    }

    /// <summary>
    /// Clears the bounce flag and the counter that CheckBounce increments.
    /// </summary>
    public void ResetBounce()
    {
        State.IsBouncing = false;
        bounceCount = 0;
    }

    public float BounceMultiplier
    {
        get { return GameplayController.GAMEPLAY_CONFIG.bounceOptions.bounceForceMultiplier; }
    }

    /// <summary>
    /// Called on the quadratic ease to predict the upward velocity per frame
    /// </summary>
    private void SetJumpEaseValuesOnAppendixreached()
    {
        // At the apex, starts an ease-in fall segment lasting the time needed to reach maximum
        // fall speed, e.g. max fall 10 under acceleration 20 gives 0.5 s.
        if (GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType != EaseType.None)
        {
            _currentJumpDuration = Mathf.Abs(_character.CharacterInfo.physics.maxFreeFallSpeed) / Mathf.Abs((_character.CharacterInfo.physics.weight * GameplayController.GAMEPLAY_CONFIG.gravity));
            //t1 = speed/a
            _currentJumpTimer = 0f;
        }
    }

    /// <summary>
    /// Air bookkeeping after collisions. It detects the apex when the resolved velocity turns
    /// downward. It handles landing (apex, jump height, recovery, air move counts, landing time)
    /// and leaving the ground (spends a jump, cancels ground-only moves). It also advances the air
    /// clock used by the jump ease and the particle cut-offs.
    /// </summary>
    private void AirMovementLogic()
    {
        float currentVelocity = _velocity.y;
        // The apex is the first airborne frame with downward resolved velocity; AirApexReached
        // latches it until landing.
        bool toMaxApex = !State.IsGrounded && currentVelocity < 0f && !State.AirApexReached;

        // Stunned characters register the apex even while taking off, and clear the latch as soon
        // as they are grounded.
        if (_character.BehaviourState.IsStunned)
        {
            if (toMaxApex)
            {
                State.AirApexReached = true;
                State.AirApexPosition = _currentPosition;
                currentJumpHeight += _currentPosition.y - _jumpStartHeight;
                _character.Controller.AirApexReached();
                SetJumpEaseValuesOnAppendixreached();
            }
            else if (State.IsGrounded)
            {
                State.AirApexReached = false;
            }
        }
        else if (!_character.BehaviourState.IsTakingOff && toMaxApex)
        {
			currentJumpHeight += _currentPosition.y - _jumpStartHeight;
			_character.Controller.AirApexReached();
            State.AirApexReached = true;
            State.AirApexPosition = _currentPosition;

            SetJumpEaseValuesOnAppendixreached();
        }

        if (State.IsGrounded && !State.WasGroundedLastFrame)
        {
            _character.Controller.OnGrounded();
            currentJumpHeight = 0f;

            // Upward force left over on landing is dropped so the character does not lift off
            // again.
            if (_externalForce.y > 0)
            {
                _externalForce.y = 0f;
            }
            _character.ResetRecovery();
            State.AirApexReached = false;
            LastLandedAt = (float)GameplayController.Instance.GameplayTime;
            ResetAirSpecialMovesCount();
            _character.OnGrounded();
        }
        if (!State.IsGrounded)
        {
            // First airborne frame: leaving the ground by any means uses up one available jump.
            if (_state.WasGroundedLastFrame)
            {
                _character.BehaviourState.AvailableJumps--;
                if (_character.CurrentMove.Move && !_character.CurrentMove.Move.executionConditions.inAir && !_character.CurrentMove.Move.allowFallOffPlatform)
                {
                    _character.KillCurrentMove();
                }

                if (_character.BehaviourState.IsJumping)//Colliding with objects first frame only
                    _character.BehaviourState.IsTakingOff = false;
            }

            // Air clock that drives JumpEase; jumps, hits, landing and the apex each reset or
            // reposition it.
            _currentJumpTimer += GameplayController.InputDeltaTime;

            if (_character.KnockBackParticlesActive() && (toMaxApex))
            {
                _character.StopKnockBackParticles();
            }
            else if (_character.LauncherParticlesActive() && _currentJumpTimer > (_reachApexAproxTime - GameplayController.GAMEPLAY_CONFIG.hitOptions.clearLauncherParticlesApexTimeOffset))
            {
                // The launcher trail stops before the predicted apex time, earlier by a configured
                // offset.
                _character.StopLauncherParticle();
            }
        }
    }

    /// <summary>
    /// Counts down the boosted momentum window started by FallOffPlatformEdge and restores the
    /// character's normal ground multiplier when it ends.
    /// </summary>
    private void CheckResetMomentum()
    {
        if (resetMomentumTimer > 0f)
        {
            resetMomentumTimer -= GameplayController.InputDeltaTime;

            if (resetMomentumTimer <= 0f)
            {
                momentumMultiplier = _character.CharacterInfo.physics.momentumMultiplier;
            }
        }
    }

    /// <summary>
    /// Records each frame's horizontal velocity, or 0 without input. On frames with neither input
    /// nor horizontal force, it adds the multiplied average of that history to carried momentum.
    /// Carried momentum then drives velocity and decays by friction, until input in its direction
    /// or any horizontal force cancels it.
    /// </summary>
    private void ApplyMomentum()
    {
        // Keeps at most six samples once the enqueue below has run.
        if (momentumCacheX.Count > 5) //sort a 5 frame average to avoid spikes
        {
            momentumCacheX.Dequeue();
        }
        if (_horizontalMovementInput != 0f)
        {
            momentumCacheX.Enqueue(_velocity.x);
        }
        else
        {
            momentumCacheX.Enqueue(0); //Preserve momentum over runs. This didnt leave momentum unless speed without input when inside a run
        }

        // The first idle frame turns the history into momentum. Because GetMomentumX empties the
        // queue, later idle frames average only zeros and add nothing. Example: samples 6, 6, 6,
        // 6, 6, 0 average 5, which at multiplier 0.5 adds 2.5.
        if (_horizontalMovementInput == 0f && _externalForce.x == 0)
        {
            float calcMomentumX = GetMomentumX();
            calcMomentumX *= State.IsGrounded ? momentumMultiplier : momentumMultiplierAir;
            _momentumValueX += calcMomentumX;
            // Clamped to the hero's sprint speed in both directions.
            _momentumValueX = Mathf.Clamp(_momentumValueX, -_character.Player.PlayerSetup.Hero.UFECharacter.physics.sprintSpeed, _character.Player.PlayerSetup.Hero.UFECharacter.physics.sprintSpeed);
        }

        if (_momentumValueX != 0f)
        {
            //if we dont move and we dont have a force direction or if our external force difers, apply momentumX
            if (_horizontalMovementInput == 0f && _externalForce.x == 0 || _externalForce.x == 0 && Mathf.Sign(_horizontalMovementInput) != Mathf.Sign(_momentumValueX))
            {
                // Momentum is added both to the input value, which pushing and the reported
                // movement read, and to the velocity.
                _horizontalMovementInput += _momentumValueX;
                _velocity.x += _momentumValueX;
                ApplyFriction(ref _momentumValueX);
            }
            else
            {
                _momentumValueX = 0f;
            }
        }
    }

    /// <summary>
    /// Average of all queued samples. It empties the queue as it reads and returns 0 when the queue
    /// is empty.
    /// </summary>
    private float GetMomentumX()
    {
        int index = momentumCacheX.Count;
        float val = 0;

        if (index > 0)
        {
            while (momentumCacheX.Count > 0)
            {
                float currVal = momentumCacheX.Dequeue();
                val += currVal;
            }
            return val / index;
        }

        return 0f;
    }

    /// <summary>
    /// Adds to the persistent external force, so the push decays through friction and gravity over
    /// later frames.
    /// </summary>
    public virtual void AddForce(Vector3 force)
    {
        if (force != Vector3.zero)
        {
            _externalForce += force;
        }
    }

    ///<summary> Only called by the Hit received method</summary>
    public virtual void SetExternalForce(Vector3 newForce)
    {
        _externalForce = newForce;
    }

    ///<summary> Only called by the Hit received method</summary>
    public virtual void AddHitForce(Vector3 force)
    {
        // After adding the hit, the current eased segment is marked finished and the apex time is
        // estimated from the new vertical force. For horizontal knockback above lightHurtLimit
        // with easing on, the segment length becomes the jump duration for that force, and the
        // vertical force becomes its ease-adjusted equivalent.
        _externalForce += force;
        // we add a jumpTimer reset to adjust our jump (min/mid/max) jump force setup
        _currentJumpTimer = _currentJumpDuration;
        JumpVariables jv = GetJumpVars(_character.CharacterInfo.physics.weight, _externalForce.y);
        _reachApexAproxTime = jv.JumpDuration;

        //here set ease cuad values acording to the charVars
        if (Mathf.Abs(_externalForce.x) > GameplayController.GAMEPLAY_CONFIG.hitOptions.lightHurtLimit)
        {
            if (GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType != EaseType.None)
            {
                _currentJumpDuration = jv.JumpDuration;
                _externalForce.y = jv.GetForce(GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType);
                _currentJumpForce = _externalForce.y;
            }
        }
    }

    ///<summary> Only called by the Hit received method</summary>
    public virtual void SetSelfAppliedHitForce(Vector3 force)
    {
        _hitSelfAppliedForce = force;
    }

    ///<summary> Only called by the Hit received method</summary>
    public virtual void AddSelfAppliedHitForce(Vector3 force)
    {
        _hitSelfAppliedForce += force;
    }

    ///<summary> Only called by the Hit received method</summary>
    public virtual void SetConstantHitForce(Vector3 force)
    {
        _constantSelfAppliedForce = force;
    }

    /// <summary>
    /// One frame only; ResetState clears it after the update.
    /// </summary>
    public virtual void AddConstantHitForce(Vector3 force)
    {
        _constantSelfAppliedForce += force;
    }

    /// <summary>
    /// A positive value starts a jump: all external force is cleared, the raw speed is stored, and
    /// JumpEase pulls it onto the eased curve from the adjusted start force. A value below the
    /// current vertical force overrides it and ends any eased segment, while other non-positive
    /// values only reset the clock.
    /// </summary>
    public virtual void SetVerticalMovementInput(float velocity)
    {
        _currentJumpTimer = 0f;
        if (velocity > 0f) //We are jumping
        {
            JumpVariables jv = GetJumpVars(_character.CharacterInfo.physics.weight, velocity);
            _currentJumpDuration = jv.JumpDuration;
            _currentJumpForce = jv.GetForce(GameplayController.GAMEPLAY_CONFIG.physicsOptions.jumpEaseType);
            ResetExternalForces(true, true);
            _externalForce.y = velocity;
        }
        else if (velocity < _externalForce.y)
        {
            _currentJumpDuration = 0; // this serves so we avoid reseting all characters platform exit
            _currentJumpTimer = 1; //force end
            _externalForce.y = velocity;
        }
    }

    public virtual void AddVerticalMovementInput(float velocity)
    {
        _externalForce.y += velocity;
    }

    /// <summary>
    /// Any explicit input, zero included, also wipes carried momentum and its history.
    /// </summary>
    public virtual void SetHorizontalMovementInput(float velocity)
    {
        _horizontalMovementInput = velocity;

        ResetMomentum();
    }

    public virtual void SetInternalDisplacementForce(Vector2 displacementForce)
    {
        _internalDisplacementForce = displacementForce;
    }
    /// <summary>
    /// Held for this frame only; AddMovingPlatformDisplacement zeroes it after use.
    /// </summary>
    public virtual void SetMovingPlatformDisplacement(Vector3 displacement)
    {
        _movingPlatformDisplacement = displacement;
    }

    /// <summary>
    /// Decays each non-zero component separately through the scalar overload, so X and Y each lose
    /// the same amount per frame.
    /// </summary>
    protected void ApplyFriction(ref Vector3 velocity)
    {
        if (velocity.x != 0f)
        {
            ApplyFriction(ref velocity.x);
        }

        if (velocity.y != 0f)
        {
            ApplyFriction(ref velocity.y);
        }

        if (velocity.z != 0f)
        {
            ApplyFriction(ref velocity.z);
        }
    }

    /// <summary>
    /// Friction Application for individual directions
    /// </summary>
    protected virtual void ApplyFriction(ref float force)
    {
        // Moves the value toward zero by dt times ground or air friction without crossing zero,
        // e.g. 5 with friction 30 at dt 0.1 becomes 2, then 0 on the next frame.
        float lhs = Mathf.Abs(force);
        lhs -= GameplayController.InputDeltaTime * (State.IsGrounded ? _character.CharacterInfo.physics.frictionOnGround : _character.CharacterInfo.physics.frictionInAir);

        if (lhs < 0f)
        {
            lhs = 0f;
        }

        force = force < 0f ? -lhs : lhs;
    }

	/// <summary>
	/// Clears the apex latch, applies the jump through SetVerticalMovementInput and records the
	/// take-off height; on a double jump, the climb since the previous take-off is first added to
	/// currentJumpHeight.
	/// </summary>
	public void Jump(float jumpSpeed)
    {
        State.AirApexReached = false;
        SetVerticalMovementInput(jumpSpeed);
        if (_character.BehaviourState.IsDoubleJumping)
        {
            currentJumpHeight += _currentPosition.y - _jumpStartHeight;
        }
        _jumpStartHeight = _currentPosition.y;
    }

    public void FallThrowPlatform() //on experimental mode we move this force to other entiy so we can have a realistic fall with parent transforms teleports
    {
        if (!_isInWarpHole)
        {
            // Drops the character down by stepHeight plus skin plus a tiny margin, without
            // resetting one-frame state. On a moving platform that is sinking, one frame of its
            // downward speed is added to the drop and to the external force, and the character is
            // unregistered.
            float forceAdditionalDisp = _physicsOptions.stepHeight + _physicsOptions.skinWidth + SMALL_VALUE;

            if (State.OnMovingPlatform)
            {
                forceAdditionalDisp -= Mathf.Min(State.MovingPlatform.Velocity.y, 0) * GameplayController.InputDeltaTime;
                AddForce(new Vector3(0, Mathf.Min(State.MovingPlatform.Velocity.y, 0), 0));
                State.OnMovingPlatform = false;
                State.MovingPlatform.RemoveObject(_character);
                State.MovingPlatform = null;
            }
            SetPosition(_currentPosition + Vector3.down * forceAdditionalDisp, false);
        }
    }

    /// <summary>
    /// Edge balance in name only, this does the on leaving platform edge acceleration to keep the speed
    /// </summary>
    public void FallOffPlatformEdge()
    {
        // Sets the momentum multiplier to 1.5 for 0.2 s; CheckResetMomentum restores the
        // character's own value when the window ends.
        momentumMultiplier = 1.5f;
        resetMomentumTimer = 0.2f;
    }

    public void ResetAirSpecialMovesCount()
    {
        AirSpecialMoveCount = 0;
        AirSecondarySpecialMoveCount = 0;
    }

    /// <summary>
    /// Zeroes external forces
    /// </summary>
    public void ResetExternalForces(bool resetX, bool resetY)
    {
        if (resetX)
        {
            _externalForce.x = 0;
        }

        if (resetY)
        {
            _externalForce.y = 0;
        }
    }

    public void ResetMomentum()
    {
        momentumCacheX.Clear();
        _momentumValueX = 0;
    }

    /// <summary>
    /// Ends any eased segment so plain gravity applies again.
    /// </summary>
    public void ResetJumpVars()
    {
        _currentJumpTimer = _currentJumpDuration = 0;
    }

    internal void ForceGrounded()
    {
    }

    //Aux enums and structs
	#region Classes and Enums
    public float GetPossibleAirTime(float verticalPush)
    {
        // Same arc maths as CalculateJumpData: seconds from a vertical push to the apex, which
        // reduces to |push| over the acceleration; e.g. a push of 10 with gravity times weight of
        // -20 gives 0.5.
        float wByG = -GameplayController.GAMEPLAY_CONFIG.gravity * _character.CharacterInfo.physics.weight;
        float t1 = Mathf.Pow(verticalPush, 2) / (wByG * 2f);
        float ret = Mathf.Sqrt((t1 * 2) / (wByG));
        return ret;
    }

    public float GetPossibleSlideTime(float horizontalPush)
    {
        //Ad = Mathf.Pow(Av,2)/2
        //Av = sqrt(Ad * 2)
        // Av = t * fG
        // t =Av/fG
        float wByG = _character.CharacterInfo.physics.frictionOnGround;
        // Time for ground friction to stop a slide, which reduces to |push| over friction, e.g. 6
        // against 12 gives 0.5 s; the result is also logged.
        float t1 = Mathf.Pow(horizontalPush, 2) / (wByG * 2f);
        float ret = Mathf.Sqrt((t1 * 2) / (wByG));
        Debug.Log("aprox Slide Time: " + ret);
        return ret;
    }

    /// <summary>
    /// Returns the cached entry whose weight and force match exactly, or builds and caches a new
    /// one, so the cache grows by one entry per distinct force.
    /// </summary>
    public JumpVariables GetJumpVars(float weight, float jumpForce)
    {
        JumpVariables ret = null;

        foreach (JumpVariables jv in _jumpVarCache)
        {
            if (jv.Equals(weight, jumpForce))
            {
                ret = jv;
                break;
            }
        }

        if (ret == null)
        {
            ret = new JumpVariables(weight, jumpForce, _character.CharacterInfo.physics.frictionInAir, _character.CharacterInfo.physics.maxFreeFallSpeed);
            _jumpVarCache.Add(ret);
        }

        if (ret != null) return ret;

        Debug.LogError("JumpVars Failed! Char weight: " + weight + " Force: " + jumpForce, this);
        return null;
    }

    #region DebugDrawData
    /// <summary>
    /// Trail settings for OnDrawGizmos: a point about every 1/60 s, at most 15 points, and the
    /// oldest dropped about once per second.
    /// </summary>
    private float debugClearTimer = 0;
    private const float DEBUG_CLEAR_TIMEOUT = 1;
    private const float DEBUG_ADD_TIMEOUT = 0.01666667f;
    private const int DEBUG_MAX_POINTS = 15;
    private float debugAddTimer = 0;
    Queue<Vector3> debugCharPosition = new Queue<Vector3>();
    #endregion

    /// <summary>
    /// Precomputed arc data for one weight and launch force. It holds the time to the apex v/a and
    /// the height v²/2a less air friction over that time. It also holds, for each ease curve, the
    /// launch force that reaches that height, and the time to reach maximum fall speed.
    /// </summary>
    public class JumpVariables
    {
        public JumpVariables(float weight, float jumpForce, float airFriction, float maxFallSpeed)
        {
            _jumpForce = jumpForce;
            _weight = weight;
            // Example: force 10 with gravity times weight of magnitude 20 gives a duration of 0.5
            // s and a height of 0.25 × 20 / 2 = 2.5, minus air friction times 0.5.
            _jumpDuration = jumpForce / Mathf.Abs(weight * -GameplayController.GAMEPLAY_CONFIG.gravity);
            _jumpHeight = Mathf.Pow(_jumpDuration, 2f) * Mathf.Abs(weight * -GameplayController.GAMEPLAY_CONFIG.gravity ) / 2f - airFriction * _jumpDuration;
            _jumpForceCubic = AdjustForceToEaseOut(CharacterMovement.EaseType.Cubic, _jumpForce, _jumpHeight, _jumpDuration, airFriction);
            _jumpForceQuadratic = AdjustForceToEaseOut(CharacterMovement.EaseType.Quadratic, _jumpForce, _jumpHeight, _jumpDuration, airFriction);
            _jumpForceSin = AdjustForceToEaseOut(CharacterMovement.EaseType.Sinusoidal, _jumpForce, _jumpHeight, _jumpDuration, airFriction);
            _timeToReachMaxFallSpeed = Mathf.Abs(maxFallSpeed) / Mathf.Abs(weight * -GameplayController.GAMEPLAY_CONFIG.gravity);
        }

        private float _jumpDuration;
        private float _jumpHeight;
        private float _weight;
        private float _jumpForce;
        private float _timeToReachMaxFallSpeed;
        private float _jumpForceQuadratic;
        private float _jumpForceCubic;
        private float _jumpForceSin;

        public float JumpForceQuadratic { get { return _jumpForceQuadratic; } }

        public float JumpForceCubic { get { return _jumpForceCubic; } }

        public float JumpHeight { get { return _jumpHeight; } }

        public float JumpDuration { get { return _jumpDuration; } }

        public float TimeToReachMaxFallSpeed { get { return _timeToReachMaxFallSpeed; } }

        /// <summary>
        /// Exact float comparison, so forces computed slightly differently produce separate cache
        /// entries.
        /// </summary>
        public bool Equals(float weight, float jumpForce)
        {
            return weight == _weight && _jumpForce == jumpForce;
        }

        /// <summary>
        /// EaseType.None, or any unlisted type, returns the raw launch force.
        /// </summary>
        public float GetForce(EaseType easeType)
        {
            switch (easeType)
            {
                case EaseType.Cubic:
                    return _jumpForceCubic;
                case EaseType.Quadratic:
                    return _jumpForceQuadratic;
                case EaseType.Sinusoidal:
                    return _jumpForceSin;
                default:
                    return _jumpForce;

            }
        }
    }

    /// <summary>
    /// None turns eased jumps off; JumpEase and SetJumpEaseValuesOnAppendixreached check against
    /// it.
    /// </summary>
    public enum EaseType
    {
        None,
        Cubic,
        Quadratic,
        Sinusoidal
    }

    /// <summary>
    /// InOut is implemented only for the sinusoidal curve in CallEaseFunction.
    /// </summary>
    public enum EaseMode
    {
        In,
        Out,
        InOut
    }
    #endregion
}
