/*
 * Moves a platform along waypoints at a fixed speed, one leg at a time, and hands its per-step
 * movement to each registered rider. On input frames DoUpdate snaps to the position computed last
 * step, picks the next waypoint when a leg ends, computes the next position and passes riders the
 * difference; between input frames it only smooths the visible position. Initialize must run
 * first, since it creates the rider list and sets up the first leg.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovingPlatform : InputUpdateObject 
{
	public PlatformMovementType movementType;
	public Transform[] movePoints;
	public PlatformPointsMovementType pointsMovementType;
	public float movementSpeed;
	public bool smoothAtWaypoints = true;
	public LedgeGrabAnchorPoint[] ledgeGrabPoints;
	public bool navigationTemporary = true;
	Transform xForm;
	Vector3 _currentPosition;
	Vector3 _desiredPosition;
	Vector3 _oldCurrentPosition;
	Vector3 _currentTarget;
	Vector3 _lastTarget;
	
	int _targetIndex = 0;
	bool _countingUp;
	float _lerpTimer;
	float _timeToReachTarget;
	List<IMovingPlatformReceiverInterface> objectsOnPlatform;
	private Collider _collider;
	
	public Vector3 Velocity
	{
		// The movement the platform will make at the next input frame, expressed per second.
		get { return (_desiredPosition - _currentPosition) / GameplayController.InputDeltaTime; }
	}
	public Vector3 VelocityLastFrame
	{
		get { return (_currentPosition - _oldCurrentPosition) / GameplayController.InputDeltaTime; }
	}

	public Collider Collider
	{
		get
		{
			if(_collider == null)
			{
				_collider = GetComponent<Collider>();
			}
			return _collider;
		}
	}
	
	void Awake()
	{
		xForm = transform;
	}
	
	public override void DoUpdate( float deltaTime, bool inputFrame ) 
	{
		if(inputFrame)
		{
			_oldCurrentPosition = _currentPosition;
			// _desiredPosition is one step ahead of _currentPosition, and riders were handed
			// exactly this difference on the previous step.
			_currentPosition = xForm.position = _desiredPosition;

			// A leg ends once the timer reaches 1; Lerp and SmoothStep clamp their parameter, so
			// any overshoot lands exactly on the waypoint.
			if(_lerpTimer >= 1 )
			{
				_lastTarget = _currentTarget;
				_currentTarget = GetNextTarget();
				_lerpTimer = 0;
				_timeToReachTarget = (_currentTarget - _lastTarget).magnitude / movementSpeed;
			}
			// A 4-unit leg at speed 2 takes 2 s, so a 0.1 s step adds 0.05 and the leg spans 20
			// input frames.
			_lerpTimer += GameplayController.InputDeltaTime/_timeToReachTarget;
	
			if(smoothAtWaypoints)
			{
				_desiredPosition = Vector3.Lerp( _lastTarget, _currentTarget, Mathf.SmoothStep(0,1,_lerpTimer) );
			}
			else
			{
				_desiredPosition = Vector3.Lerp( _lastTarget, _currentTarget, _lerpTimer );
			}
			MoveObjectsOnPlatform();
			UpdateLedgeGrabPointsPositions();
		}
		else
		{
			xForm.position = GameplayController.Instance.SmoothPosition(_currentPosition, _desiredPosition);
		}
	}
	

	private void UpdateLedgeGrabPointsPositions()
	{
		if (ledgeGrabPoints != null)
		{
			for (int i = 0; i < ledgeGrabPoints.Length; i++)
			{
				ledgeGrabPoints[i].CalculatePoints();
			}
		}
	}

	void MoveObjectsOnPlatform()
	{
		for(int i=0; i<objectsOnPlatform.Count; i++)
		{
			if(objectsOnPlatform[i] != null)
			{
				// Each rider gets the step the platform is about to take, so it moves by the same
				// amount in its own update.
				objectsOnPlatform[i].SetMovingPlatformDisplacement(_desiredPosition - _currentPosition);
			}
		}
	}
	
	public override void Initialize()
	{
		_currentPosition = xForm.position;
		_desiredPosition = xForm.position;
		_lastTarget = xForm.position;
		
		// The first leg runs from wherever the platform starts to movePoints[0], leaving
		// _targetIndex at 0.
		_currentTarget = movePoints[0].position;
		_timeToReachTarget = (_currentTarget - _lastTarget).magnitude / movementSpeed;
		_lerpTimer = 0;
		_countingUp = true;
		
		objectsOnPlatform = new List<IMovingPlatformReceiverInterface>(10);

		if( movePoints.Length < 2 )
		{
			Debug.LogError("Moving platform needs at least 2 points to move between", gameObject);
		}

		LevelSetup.Instance.pathfinding.NavigationElementAdd(new Collider[] { Collider }, true, navigationTemporary);

		GameplayController.Instance.AddMovingPlatform(this);


		if (ledgeGrabPoints != null)
		{
			for (int i = 0; i < ledgeGrabPoints.Length; i++)
			{
				ledgeGrabPoints[i].OnCharacterGrabbed += MovingPlatform_OnCharacterGrabbed;
				ledgeGrabPoints[i].OnCharacterFree += MovingPlatform_OnCharacterFree;
				ledgeGrabPoints[i].MovingAnchor = true;
			}
		}
	}

	void MovingPlatform_OnCharacterFree(BrawlerCharacter bc)
	{
	}

	void MovingPlatform_OnCharacterGrabbed(BrawlerCharacter bc)
	{
		// A character grabbing one of this platform's ledges is registered as a rider and its
		// movement state is pointed at this platform.
		RegisterObject(bc);
		bc.Movement.State.OnMovingPlatform = true;
		bc.Movement.State.MovingPlatform = this;
	}

	/// <summary>
	/// Loop visits 0, 1, …, n-1 and returns to 0; PingPong with three points goes 0, 1, 2, 1, 0, 1,
	/// turning at an end and stepping inward in the same call. Any other movement type keeps the
	/// index, so the target stays put.
	/// </summary>
	Vector3 GetNextTarget()
	{
		switch(pointsMovementType)
		{
			case PlatformPointsMovementType.Loop:
				if(_targetIndex >= movePoints.Length-1 )
				{
					_targetIndex = 0;
				}
				else
				{
					_targetIndex++;
				}
				break;
			case PlatformPointsMovementType.PingPong:
				if( _countingUp )
				{
					if(_targetIndex >= movePoints.Length-1 )
					{
						_targetIndex = movePoints.Length-2;
						_countingUp = false;
					}
					else
					{
						_targetIndex++;
					}
				}
				else if( _targetIndex == 0 )
				{
					_targetIndex = 1;
					_countingUp = true;
				}
				else
				{
					_targetIndex--;
				}
				break;
		}
		return movePoints[_targetIndex].position;
	}

	public void RegisterObject( IMovingPlatformReceiverInterface obj )
	{
		// Duplicates are ignored, so a rider is moved once per step however often it registers.
		if( !objectsOnPlatform.Contains(obj) )
		{
			objectsOnPlatform.Add(obj);
		}
	}

	public void RemoveObject( IMovingPlatformReceiverInterface obj )
	{
		if( objectsOnPlatform.Contains(obj) )
		{
			objectsOnPlatform.Remove(obj);
		}
	}
}
