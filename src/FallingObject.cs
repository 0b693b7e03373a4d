/*
 * Moves an object under gravity and horizontal friction once per input step, snapping it onto
 * ground found by a downward raycast and letting a moving platform it stands on carry it. After
 * Initialize, each DoInputUpdate runs InputMove, which integrates velocity, adds any push a
 * platform stored through SetMovingPlatformDisplacement, resolves ground contact, checks fallout
 * triggers and then writes the position.
 */
using System;
using UnityEngine;

public class FallingObject : MonoBehaviour, IMovingPlatformReceiverInterface
{
	public float maxFallSpeed = -15;
	public float acceleration = 20;
	public float airFric = 1f;
	public float groundFric = 20;

	public event Action<bool> OnAirStateChanged;

	protected MovingPlatform _movingPlatform;
	/// <summary>
	/// Moves the registration from the old platform to the new one, so the object is in at most one
	/// platform's rider list; setting the same platform again does nothing.
	/// </summary>
	protected MovingPlatform MovingPlatformOn 
	{
		get { return _movingPlatform; }
		set
		{
			if( value != _movingPlatform)
			{
				if(_movingPlatform != null)
				{
					_movingPlatform.RemoveObject(this);
				}
				if(value != null)
				{
					value.RegisterObject(this);
				}
				_movingPlatform = value;
			}
		}
	}

	public Transform XForm { get; protected set; }

    const float SKIN_WIDTH = 0.2f;

    protected Vector3 lastPosition;
    protected Vector3 currentVelocity = Vector3.zero;

	bool _inAir;
	Vector3 movingPlatformDisplacement;


	public bool InAir
	{
		get { return _inAir; }

		set
		{
			if( value != _inAir )
			{
				_inAir = value;
                AirStateChanged( _inAir );
            }
		}
	}

	public virtual void Initialize()
	{
		InAir = true;
		XForm = transform;
		MovingPlatformOn = null;
	}

	public void SetVelocity(Vector3 velocity)
	{
		currentVelocity = velocity;
	}

	public virtual void DoInputUpdate()
	{
		if(!XForm.gameObject.activeInHierarchy)
		{
			return;
		}
		InputMove();
	}

	protected virtual void InputMove()
	{
		// Gravity lowers vertical speed by acceleration times the step, floored at maxFallSpeed:
		// with 20 and a 0.1 s step it drops by 2 per step until it reaches -15.
		currentVelocity.y = Mathf.Max(currentVelocity.y - GameplayController.InputDeltaTime*acceleration, maxFallSpeed);
		float movementFriction = -Mathf.Sign(currentVelocity.x) * (InAir ? airFric : groundFric);
		// Friction opposes the current horizontal direction and the clamp stops the speed at zero
		// instead of reversing it: vx 3, ground friction 20 and a 0.1 s step give max(3 - 2, 0) =
		// 1, then 0.
		if(movementFriction > 0)
		{
			currentVelocity.x = Mathf.Min(currentVelocity.x + GameplayController.InputDeltaTime * movementFriction, 0);
		}
		else
		{
			currentVelocity.x = Mathf.Max(currentVelocity.x + GameplayController.InputDeltaTime * movementFriction, 0);
		}

		var displacement = currentVelocity * GameplayController.InputDeltaTime;
		if (MovingPlatformOn) 
		{
			displacement += movingPlatformDisplacement;
			// The platform push is used once and cleared, so it is not applied again next step.
			movingPlatformDisplacement = Vector3.zero;
		}
		bool onGround = false;
		RaycastHit hit;
		LayerMask layerMask = GameplayController.GAMEPLAY_CONFIG.groundLayerMask;
		Vector3 groundRayOrigin = XForm.position + Vector3.up * SKIN_WIDTH;
		// The ray starts SKIN_WIDTH above the feet and reaches as far as this step would move
		// down; gravity makes a resting object's speed negative again each step, so the ray keeps
		// firing while it stands.
		if(displacement.y < 0 && NordevexTools.Raycast(groundRayOrigin, Vector3.down, SKIN_WIDTH+Mathf.Abs(displacement.y), layerMask, out hit, Color.grey))
		{
			onGround = true;
			// Stops 0.005 above the hit point: a hit at distance 0.4 lies 0.2 below the feet, so a
			// step of -0.5 becomes max(-0.5, -0.195) = -0.195.
			displacement.y = Mathf.Max( displacement.y, -hit.distance+SKIN_WIDTH+0.005f );
			currentVelocity.y = 0;
			var newMovingPlatform = hit.collider.gameObject.GetComponent<MovingPlatform>();
			if (newMovingPlatform != null)
			{
				MovingPlatformOn = newMovingPlatform;
			}
		}

		TestFalloutTriggerCollision();

		InAir = !onGround;

		if (InAir)
		{
			MovingPlatformOn = null;
		}
		
		lastPosition = XForm.position;
		XForm.position += displacement;
	}

	void TestFalloutTriggerCollision()
	{
		// Tests the position reached by the previous step, and only when that step moved the
		// object.
		if (XForm.position != lastPosition) // check for falling into a falltrigger collider
		{
			for (int i = 0, c = LevelSetup.Instance.falloutTriggers.Length; i < c; i++)
			{
				if (LevelSetup.Instance.falloutTriggers[i].TestCollision(XForm.position))
				{
					HitFalloutTrigger();
				}
			}
		}
	}

	protected virtual void HitFalloutTrigger()
	{
		XForm.position = Singleton<MenuSelections>.Instance.CurrentLevel.meteorSpawnPosition;
		currentVelocity = Vector3.zero;
		MovingPlatformOn = null;
	}

	public void SetMovingPlatformDisplacement(Vector3 displacement)
	{
		movingPlatformDisplacement = displacement;
	}

    protected virtual void AirStateChanged( bool inAir )
	{
		OnAirStateChanged.InvokeSafe( inAir );
	}
}
