/*
 * Runs a pooled visual effect through spawn, follow and teardown. Spawn places the object relative
 * to a target with an offset, optional mirroring and a z-axis angle, starts a hide timer and
 * activates its particle systems. While the sticky flags are set, LateUpdate keeps the effect
 * attached to the target's position, rotation or facing. StopEmission halts emission and may play
 * a deactivation animation and wait. Deactivate then resets the transform and child effects,
 * disables the object and can return it to the object pool. Timers run as gameplay coroutines when
 * a GameplayController exists, and otherwise as realtime coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxActivator : MonoBehaviour
{
	[Header("Mirroring", order = 1)]
	[Space(20, order = 2)]
	public bool canBeMirrored = false;
	public GameObject customMirroredVersion;
	public GameObject customNonMirroredVersion;
	public bool canBeRotated = true;

	[Space(20, order = 1)]
	[Header("Offset", order = 2)]
	[Space(20,order = 3)]
	public bool useOffset;
    public Vector3 offset;
    
	[Space(20, order = 1)]
	[Header("Auto Hide", order = 2)]
	[Space(20,order = 3)]
	public float hideTime = 1;
	[Tooltip("Make it longer or equal to the deactivation animation, if you plan to use it")]
	public float deactivateAfterHideTime = 0;
	public bool stopStickyAfterDeactivation = false;
	public string activationAnimation = string.Empty;
	public string deactivationAnimation = string.Empty;
	public GameObject[] deactivateOnHide;

	public Animation FxAnimation;

    /// <summary>
    /// Filled by Initialize with every particle system on this object and its children, including
    /// inactive ones. ResetFX never clears it, so the search runs only on an instance's first use.
    /// </summary>
    protected List<ParticleSystem> _particleSystems;
    protected List<TrailRenderer> _trailRenderers;
	protected Transform _target;
	/// <summary>
	/// Offset from _target, stored unmirrored; GetPositionByTarget negates its x when the effect is
	/// mirrored.
	/// </summary>
	private Vector3 _offset;
	/// <summary>
	/// Extra rotation in degrees around z, added by UpdateRotation.
	/// </summary>
	private float _angle;
	protected bool _stickyPosition;
	protected bool _stickyRotation;
	protected bool _stickyMirroring;
	protected bool _stickToPlatform;
	protected BrawlerCharacter _character;

	private bool _isMirrored;
	protected bool emissionStopped;
	protected Transform xForm;

	/// <summary>
	/// Character facing sign at spawn or at the last detected flip; LateUpdate compares against it
	/// to notice turns.
	/// </summary>
	private float _lastDirectionSign;
	/// <summary>
	/// Captured by Initialize. When Spawn triggers the capture, these hold the freshly reset
	/// transform, taken before Mirror or UpdateRotation change it.
	/// </summary>
	private Quaternion _savedRotation;
	private Vector3 _savedScale;
	/// <summary>
	/// Handle of the pending hide timer, one per runner type. It is cleared when the timer fires or
	/// when StopEmission cancels it.
	/// </summary>
	private GameplayCoroutine _stopDelayed;
	private Coroutine _stopDelayedRealtime;
	protected bool _initialized = false;
	/// <summary>
	/// Handles of a pending delayed deactivation. While either is set, StopEmission returns early,
	/// and Activate or Deactivate cancels them.
	/// </summary>
	GameplayCoroutine _deactivateCoroutine;
	Coroutine _deactivateRealtimeCoroutine;
	
	void Awake()
    {
        xForm = transform;
    }

	public List<ParticleSystem> ParticleSystems { get { return _particleSystems; }}

	/// <summary>
	/// GetComponentsInChildren includes this object itself and, with true, inactive children, so
	/// later emission toggles reach all of them.
	/// </summary>
	private void ParticleSystemSearch(Transform xform)
    {        
        var ps = xform.GetComponentsInChildren<ParticleSystem>( true );
        if (ps != null && ps.Length > 0)
        {
			// disable motion vector generation for particles due to movement (causes artifacts)
            for(int i=0,i_max=ps.Length; i<i_max; ++i)
            {
                var p = ps[i];
                _particleSystems.Add(p);
                var renderer = p.GetComponent<ParticleSystemRenderer>();
                if (renderer && renderer.motionVectorGenerationMode == MotionVectorGenerationMode.Object )
                {
                    renderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
                }
            }
        }
    }

    void TrailRendererSearch(Transform xform)
    {
        var tr = xform.GetComponentsInChildren<TrailRenderer>(true);
        if (tr != null && tr.Length > 0)
        {
            for (int i = 0, i_max = tr.Length; i < i_max; ++i)
            {
                _trailRenderers.Add(tr[i]);
            }
        }
    }

	/// <summary>
	/// Example: a stored offset of (0.5, 1, 0) on a mirrored effect lands at target + (-0.5, 1, 0).
	/// </summary>
	protected Vector3 GetPositionByTarget(bool isMirrored)
	{
		var newOffset = _offset;
		if (isMirrored)
		{
			newOffset.x *= -1;
		}

		return _target.position + newOffset;
	}

	/// <summary>
	/// Runs once per use. ResetFX clears _initialized, so the next Spawn or Activate captures the
	/// transform again, while the particle and trail lists, once built, are kept.
	/// </summary>
	public virtual void Initialize()
	{
		if (_initialized) return;
        
		xForm = transform; // just in case non unity transform function is called too early
        
		// remember original transform
		_savedRotation = transform.rotation;
		_savedScale = transform.localScale;

        // setup particles
		if (_particleSystems == null)
		{
			_particleSystems = new List<ParticleSystem>(20);
			ParticleSystemSearch( transform ); 
		}
        // setup trail renderers
        if (_trailRenderers == null)
        {
            _trailRenderers = new List<TrailRenderer>(10);
            TrailRendererSearch(transform);
        }

        _initialized = true;
    }
	
	
	/// <summary>
	/// Resolves the body-part transform and falls back to the character root. A non-sticky effect
	/// marked stickToGround on a moving platform is anchored to the platform with position
	/// stickiness so it rides along. Any other effect is anchored to the body part using the info's
	/// sticky flags.
	/// </summary>
	public void Spawn(BrawlerCharacter character, ParticleInfo particleInfo)
	{
		_character = character;
		_stickyMirroring = particleInfo.stick && particleInfo.stickyMirroring;
		_lastDirectionSign = _character.DirectionSign;
		
		Transform target = character.HitBoxesScript.GetBodyPartTransform(particleInfo.bodyPart);
		
		if (!target)
			target = character.charRoot;
		
		// A positive durationOverwrite replaces hideTime on this instance.
		if (particleInfo.durationOverwrite > 0)
		{
			hideTime = particleInfo.durationOverwrite;
		}
		
		if (!particleInfo.stick && particleInfo.stickToGround && character.Movement.State.OnMovingPlatform && character.Movement.State.MovingPlatform)
		{
			var tr = character.Movement.State.MovingPlatform.transform;
			// The offset is measured from the platform and flipped when facing left, because
			// GetPositionByTarget flips it again. Example: with the body part 2 units right of the
			// platform, offSet x 0.5 and mirroring, the stored x is -2 + 0.5 = -1.5. That is
			// flipped to 1.5, so the effect sits 0.5 left of the body part.
			Vector3 newOffset = target.position - tr.position;
			bool isMirrored = _character.DirectionSign < 0;
			if (isMirrored)
			{
				newOffset.x *= -1;
			}
			newOffset += particleInfo.offSet;
			Spawn(tr, newOffset, true, false, isMirrored, particleInfo.angleOffset);
		}
		else
		{
			Spawn(target, particleInfo.offSet, particleInfo.stick, particleInfo.stickyRotation, _character.DirectionSign < 0, particleInfo.angleOffset);
		}
	}
	
	/// <summary>
	/// Stores the anchor and sticky flags that LateUpdate reads, then spawns at the anchor's
	/// current offset position.
	/// </summary>
	public void Spawn(Transform target, Vector3 offset, bool stickyPosition = false, bool stickyRotation = false,  bool isMirrored = false, float angle = 0)
	{
		_target = target;
		_offset = offset;
		_stickyPosition = stickyPosition;
		_stickyRotation = stickyRotation;

		Spawn(GetPositionByTarget(isMirrored), isMirrored, angle);
	}

	/// <summary>
	/// _isMirrored is cleared first and set again only through Mirror, so a reused pool object
	/// starts unmirrored. With hideTime of 0 or less no timer starts, and the effect stays until
	/// StopEmission is called.
	/// </summary>
	public virtual void Spawn(Vector3 position, bool isMirrored = false, float angle = 0)
	{
		_isMirrored = false;
		
		if (hideTime > 0)
		{
			if (GameplayController.Instance)
			{
				_stopDelayed = GameplayController.Instance.StartGameplayCoroutine(StopDelayed(hideTime));
			}
			else if(BaseMenuController<MainMenuController>.Instance)
			{
				_stopDelayedRealtime = BaseMenuController<MainMenuController>.Instance.StartCoroutine(StopDelayedRealtime(hideTime));
			}
			else
			{
				_stopDelayedRealtime = StartCoroutine(StopDelayedRealtime(hideTime));
			}
		}

		// The custom versions are switched only when both are assigned; otherwise Mirror negates x
		// scale instead.
		if (customMirroredVersion && customNonMirroredVersion)
		{
			customMirroredVersion.SetActive(isMirrored);
			customNonMirroredVersion.SetActive(!isMirrored);
		}

		// The reset happens before Initialize, so a first capture saves these values.
		// UpdateRotation rotates relative to the current rotation, so angles do not pile up across
		// reuses.
		transform.localRotation = Quaternion.identity;
		transform.position = position;
		transform.localScale = Vector3.one;
		this._angle = angle;
		
		Initialize();
		
		if (isMirrored)
		{
			Mirror();
		}

		if (canBeRotated)
		{
			UpdateRotation();
		}

		Activate();
	}

	/// <summary>
	/// Clears its own handle before StopEmission, so that call does not try to stop the coroutine
	/// that is running it.
	/// </summary>
	private IEnumerator StopDelayed(float seconds)
	{
		yield return new WaitForGameTime(seconds);

		_stopDelayed = null;
		
		StopEmission();
	}
	
	private IEnumerator StopDelayedRealtime(float seconds)
	{
		yield return new WaitForSecondsRealtime(seconds);

		_stopDelayedRealtime = null;
		
		StopEmission();
	}
	
	/// <summary>
	/// Applies Mirror, then adds the rotation angle on top of the current rotation.
	/// </summary>
	public void Turn(int dir)
	{
		Mirror();
		if (canBeRotated)
		{
			UpdateRotation();
		}
	}

	/// <summary>
	/// Rotates relative to the current rotation, so callers reset it first where needed. When
	/// mirrored without a scale flip the angle is reflected, so _angle 30 becomes 150. With sticky
	/// rotation, the target's local z angle is added, or subtracted when mirrored.
	/// </summary>
	protected virtual void UpdateRotation()
	{
		float angle;
		if (_isMirrored && !canBeMirrored)
		{
			angle = 180 - _angle - (_stickyRotation ? _target.localEulerAngles.z : 0);
		}
		else
		{
			angle = _angle + (_stickyRotation ? _target.localEulerAngles.z : 0);
		}
		if (angle != 0)
		{
			transform.Rotate(Vector3.forward,angle);
		}
	}

	/// <summary>
	/// Only sets the flag and, when mirroring is allowed and no custom versions exist, flips x
	/// scale. It never un-mirrors, so LateUpdate restores the scale and clears the flag before
	/// calling it again.
	/// </summary>
	protected virtual void Mirror()
	{
		_isMirrored = true;
		if (canBeMirrored)
		{
			if (!customMirroredVersion || !customNonMirroredVersion)
			{
				transform.localScale = new Vector3(-1, 1, 1);
			}
		}
	}

	/// <summary>
	/// Runs after the target has moved in Update. Rotation is first reset to the saved one, and a
	/// facing change rebuilds mirroring. The position then follows using the current mirroring, and
	/// the sticky angle is applied last.
	/// </summary>
	protected virtual void LateUpdate()
	{
		if (_stickyRotation)
		{
			transform.rotation = _savedRotation;
		}
		// A flip is detected by comparing DirectionSign with the last seen sign; the state is
		// rebuilt from the saved rotation and scale.
		if (_character && _stickyMirroring && _character.DirectionSign != _lastDirectionSign)
		{
			_isMirrored = false;
			_lastDirectionSign = _character.DirectionSign;
			transform.rotation = _savedRotation;
			transform.localScale = _savedScale;
			if (_character.DirectionSign < 0)
			{
				Mirror();
			}

			if (canBeRotated)
			{
				UpdateRotation();
			}
		}
		if (_target && _stickyPosition)
		{
			transform.position = GetPositionByTarget(_isMirrored);
		}
		if (_stickyRotation && canBeRotated)
		{
			UpdateRotation();
		}
	}

	/// <summary>
	/// From now on LateUpdate leaves the effect where it is instead of following the target.
	/// </summary>
	public void StopBeingSticky()
	{
		_stickyPosition = false;
		_stickyRotation = false;
		_stickyMirroring = false;
	}

	/// <summary>
	/// Cancels any pending hide timer first. If a delayed deactivation is already pending it
	/// returns, so repeated calls do not restart the delay. Otherwise emission stops and the
	/// deactivateOnHide objects are hidden. The effect is then deactivated at once, or after
	/// deactivateAfterHideTime while the deactivation animation plays.
	/// </summary>
	public virtual void StopEmission(bool returnToPool = true, bool forceParticlesToEnd = false)
	{
		if (_stopDelayed != null)
		{
			if (GameplayController.Instance)
			{
				GameplayController.Instance.StopGameplayCoroutine(_stopDelayed);
			}
			_stopDelayed = null;
		}
		if (_stopDelayedRealtime != null)
		{
			if (BaseMenuController<MainMenuController>.Instance)
			{
				BaseMenuController<MainMenuController>.Instance.StopCoroutine(_stopDelayedRealtime);
			}
			else
			{
				StopCoroutine(_stopDelayedRealtime);
			}
			_stopDelayedRealtime = null;
		}
		
		if (_deactivateCoroutine != null || _deactivateRealtimeCoroutine != null)
		{
			return;
		}

		ToggleEmission(false);

		for (var i = 0; i < deactivateOnHide.Length; i++)
		{
			var o = deactivateOnHide[i];
			o.SetActive(false);
		}

		//if it's a particle we don't need the lag
		if (forceParticlesToEnd)
		{
			//this will handle the remote fx well
			PlayDeactivation();

			// Deactivate(false) disables the object without returning it to the pool.
			if (deactivateAfterHideTime <= 0)
			{
				Deactivate(false);
			}
			

		}
		else if (deactivateAfterHideTime > 0 && gameObject.activeInHierarchy)
		{
			PlayDeactivation();
			
			if (stopStickyAfterDeactivation)
			{
				_stickyPosition = false;
				_stickyRotation = false;
				_stickyMirroring = false;
			}
			
			// Waits in game time under a GameplayController, otherwise in real time via
			// ParticleEffectsHelper. With neither present, nothing is scheduled and the object
			// stays active with emission stopped.
			if ( GameplayController.Instance )
				_deactivateCoroutine = GameplayController.Instance.StartGameplayCoroutine(DeactivateDelayed(returnToPool));
			else if ( Singleton<ParticleEffectsHelper>.Instance ) 
				_deactivateRealtimeCoroutine = Singleton<ParticleEffectsHelper>.Instance.StartCoroutine(DeactivateDelayedRealtime(returnToPool));
		}
		else
		{
			Deactivate(returnToPool);
		}
	}

	/// <summary>
	/// Cancels a pending delayed deactivation, so an earlier stop does not turn off the
	/// re-activated effect. Then it enables the object, restarts each particle system and plays the
	/// activation animation if one is named.
	/// </summary>
	public virtual void Activate()
	{
		// stop coroutines if currently stopping prefab to deactivate it
		if (_deactivateCoroutine != null)
		{
			GameplayController.Instance.StopGameplayCoroutine(_deactivateCoroutine);
			_deactivateCoroutine = null;
		}
		if (_deactivateRealtimeCoroutine != null)
		{
			if (Singleton<ParticleEffectsHelper>.Instance)
			{
				Singleton<ParticleEffectsHelper>.Instance.StopCoroutine(_deactivateRealtimeCoroutine);
			}
			_deactivateRealtimeCoroutine = null;
		}

		Initialize();
		
		gameObject.SetActive(true);
		ToggleEmission(true);
		if (FxAnimation != null && activationAnimation != string.Empty)
		{
			FxAnimation.Play(activationAnimation);
		}
	}
	
	/// <summary>
	/// Play and Stop get false so children are not touched, since every child system is already in
	/// the list itself.
	/// </summary>
	private void ToggleEmission(bool value)
	{
		if (_particleSystems != null)
		{
			for (int i = 0; i < _particleSystems.Count; i++)
			{
				var emitter = _particleSystems[i].emission;
				emitter.enabled = value;
				if (value)
					_particleSystems[i].Play(false);
				else
					_particleSystems[i].Stop(false);
			}
		}

		emissionStopped = !value;
	}

	protected virtual void PlayDeactivation()
	{
		if (FxAnimation != null && deactivationAnimation != string.Empty)
		{
			FxAnimation.Play(deactivationAnimation);
		}
	}

	/// <summary>
	/// The handle is cleared before Deactivate, so Deactivate does not stop the coroutine that is
	/// running it.
	/// </summary>
	private IEnumerator DeactivateDelayed(bool returnToPool)
	{
		yield return new WaitForGameTime(deactivateAfterHideTime);
		_deactivateCoroutine = null;
		Deactivate(returnToPool);
	}
	
	private IEnumerator DeactivateDelayedRealtime(bool returnToPool)
	{
		yield return new WaitForSecondsRealtime(deactivateAfterHideTime);
		_deactivateRealtimeCoroutine = null;
		Deactivate(returnToPool);
	}

	//reset this fx - game specific code to prepare for going back to the pool
	public virtual void ResetFX()
	{
		// The transform is restored only if Initialize captured it. _initialized is then cleared
		// so the next use captures it again.
		if (_initialized && transform)
		{
			transform.rotation = _savedRotation;
			transform.localScale = _savedScale;
		}
		
		_initialized = false;
        
        if (_particleSystems != null)
        {
            for (int i = 0, i_max = _particleSystems.Count; i < i_max; ++i)
            {
                // Drops skinned mesh shape sources and trail history so the next use starts clean.
                ParticleSystem particleSystem = _particleSystems[i];
                var shape = particleSystem.shape;
                shape.skinnedMeshRenderer = null;
            }
        }

		if (_trailRenderers != null)
		{
			for (int i = 0, i_max = _trailRenderers.Count; i < i_max; ++i)
			{
				if (_trailRenderers != null)
				{
					_trailRenderers[i].Clear();
				}
			}
		}

		// Shows again the objects that StopEmission hid.
		for (var i = 0; i < deactivateOnHide.Length; i++)
		{
			var o = deactivateOnHide[i];
			o.SetActive(true);
		}
	}

	/// <summary>
	/// this != null uses Unity's overloaded equality, so a destroyed component does nothing.
	/// Pending delays are cancelled and state is reset, then the object is disabled, and only after
	/// that is it returned to the pool if asked.
	/// </summary>
	public virtual void Deactivate(bool returnToPool = true)
	{
		if(this != null)
		{
			if (_deactivateCoroutine != null)
			{
				GameplayController.Instance.StopGameplayCoroutine(_deactivateCoroutine);
				_deactivateCoroutine = null;
			}
			if (_deactivateRealtimeCoroutine != null)
			{
				if (Singleton<ParticleEffectsHelper>.Instance)
				{
					Singleton<ParticleEffectsHelper>.Instance.StopCoroutine(_deactivateRealtimeCoroutine);
				}
				_deactivateRealtimeCoroutine = null;
			}

			ResetFX();

			gameObject.SetActive(false);

			if (returnToPool)
				ObjectPool.ReturnObject(gameObject);
		}
	}
}
