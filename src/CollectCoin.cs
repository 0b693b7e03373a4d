/*
 * Handles a coin pickup for the coin collector mode. Each input update puts the coin in one of
 * three states: it counts down a delayed activation, flies along a Bezier curve to a new position,
 * or sits idle and tests box overlaps against each character. A touch reports the collector to the
 * game mode, removes the coin from the mode's spawned list, and after about one second of gameplay
 * time hides it and returns it and its radar dot to the object pool. Initialize must run first
 * because it builds the collision arrays and sets XForm.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectCoin : FallingObject
{
	public HurtBox hurtBox;
	public HitBox hitBox;

	private HurtBoxInstance hurtBoxInstance;

	public int positionID;

	public GameObject idleOnGroundEffect;
	public GameObject idleInAirEffect;
	public GameObject pickUpEffect;
	public GameObject untouchableEffect;

	public Transform CoinCenterXForm;

	public GameObject bezierCurveHolder;
	public BezierCurve bezierCurve;
	public BezierPoint[] bezierPoints;

	private const float flySpeed = 10f ; 

	private float _delayedActivationTimer;
	private bool _delayedActivation;
	private CoinCollectorGameMode _gameMode;

	private HitBox[] hitBoxArray;
	private List<HurtBoxInstance> hurtBoxList;

	public bool IsCollected { get; internal set; }

	public void Initialize(CoinCollectorGameMode ccGM, int posID)
	{
        Initialize();

		_delayedActivationTimer = 0f;
		_deactivating = false;
		_gameMode = ccGM;
		idleOnGroundEffect.gameObject.SetActive(false);
		idleInAirEffect.gameObject.SetActive(false);
		pickUpEffect.gameObject.SetActive(false);
		untouchableEffect.gameObject.SetActive(true);
		positionID = posID;
		IsCollected = false;
		// A negative position ID marks the coin as collected from the start.
		if (posID < 0)
		{
			IsCollected = true;
		}
		_flyToTarget = false;

		// Single-element containers are built once so the per-update collision tests can reuse
		// them.
		hurtBoxInstance = new HurtBoxInstance(hurtBox);
		hitBoxArray = new HitBox[] { hitBox };
		hurtBoxList = new List<HurtBoxInstance>() { hurtBoxInstance };

		XForm = transform;
		_flyTarget = null;
	}

    ObjectRadarDot _radarDot = null;

    public void SetradarDot(ObjectRadarDot radarDot)
    {
        _radarDot = radarDot;
        // Show followed by Hide binds the dot to XForm at size 0.1 but leaves it hidden until
        // UpdateDot runs; XForm comes from Initialize.
        _radarDot.Show(XForm, 0.1f, 0.1f);
        _radarDot.Hide();
    }

	public override void DoInputUpdate()
	{
        if (GameModeHandler.Instance.GameplayEnded)
		{
			return;
		}

		if (_radarDot != null && !_flyToTarget && !_deactivating)
		{
            _radarDot.UpdateDot();
		}
		else if (_radarDot != null)
		{
			_radarDot.Hide();
		}

		hurtBoxInstance.Position = CoinCenterXForm.position;
		// Only coins with a negative position ID get the base falling movement; coins at spawn
		// points stay still.
		if (positionID < 0)
		{
			// always move coin when on the ground
			base.DoInputUpdate();
		}

		// While delayed, the timer adds InputDeltaTime until it reaches the mode's timeout; for
		// example, a 0.5 timeout with 0.1 steps ends after about five updates, and the coin cannot
		// be collected during that time.
		if (_delayedActivation)
		{
			if (_delayedActivationTimer < _gameMode.GetCoinActivationTimeoutOnHit())
			{
				_delayedActivationTimer += GameplayController.InputDeltaTime;
			}
			else
			{
				_delayedActivation = false;
			}
		}
		else if (_flyToTarget && _flyTarget.HasValue)
		{
			FlyToTargetPosition();
		}
		else
		{
			// Leaves before the idle effects and the collision test while deactivating, or when a
			// negative-ID coin still has a stored fly target.
			if(_deactivating || (positionID < 0 && _flyTarget != null))
			{
				return;
			}

			idleInAirEffect.gameObject.SetActive(true);
			untouchableEffect.gameObject.SetActive(false);

			CheckForPlayerCollision();
		}
	}

	private float _flyBackSpeed;
	private float _flyTimer;
	private Vector3? _flyTarget;
	private bool _flyToTarget;
	private bool _deactivating;

	private void FlyToTargetPosition()
	{
		// _flyTimer is the curve parameter from 0 to 1, scaled by speed; at speed 2 with 0.016 per
		// update it grows by 0.032 per step and snaps to the target after about 32 updates.
		_flyTimer += GameplayController.InputDeltaTime * _flyBackSpeed;
		if (_flyTimer > 0.999f)
		{
			// Re-parents the curve under the coin after it was detached for the flight, when the
			// curve points were kept fixed in world space.
			bezierCurveHolder.transform.parent = transform;
			_flyToTarget = false;
			_delayedActivation = false;
			if (IsCollected)
			{
				idleOnGroundEffect.gameObject.SetActive(true);
			}
			else
			{
				idleInAirEffect.gameObject.SetActive(true);
			}
			untouchableEffect.gameObject.SetActive(false);
			_flyTimer = 0f;
			XForm.position = _flyTarget.Value;
		}
		else
		{
			XForm.position = bezierCurve.GetPointAt(_flyTimer);
		}
	}

	private void CheckForPlayerCollision()
	{
		for (int index = 0; index < GameplayController.Instance.CharacterControllers.Count; index++)
		{
			BrawlerCharacter player = GameplayController.Instance.CharacterControllers[index].Character;
			// Disabled characters and characters in the meteor state cannot collect.
			if (player.enabled == false || player.BehaviourState.InMeteor)
			{
				continue;
			}
			// Tests the coin's hit box against the player's hurt boxes, then the player's hit
			// boxes against the coin; the first character in list order to overlap collects it.
			MoveCollisionInfo hitMove = HitBoxesScript.TestCollision(hitBoxArray, player.HitBoxesScript.activeHurtBoxes, HitConfirmType.Hit);
			if (hitMove != null)
			{
				FlyToPlayer(player);
				return;
			}
			hitMove = HitBoxesScript.TestCollision(player.HitBoxesScript.hitBoxes, hurtBoxList, HitConfirmType.Hit);
			if (hitMove != null)
			{
				FlyToPlayer(player);
				return;
			}
		}
	}

	private void FlyToPlayer(BrawlerCharacter bc)
	{
		_gameMode.CoinCollected(bc);
		TriggerDelayedDeactivate();
	}

	public void TriggerDelayedDeactivate()
	{
		_deactivating = true;
		idleOnGroundEffect.gameObject.SetActive(false);
		idleInAirEffect.gameObject.SetActive(false);
		pickUpEffect.gameObject.SetActive(true);
		untouchableEffect.gameObject.SetActive(false);
		MovingPlatformOn = null;
		_gameMode.RemoveSpawnedCoin(this, positionID, IsCollected);
		GameplayController.Instance.StartGameplayCoroutine(DealyedDeativate());
	}

	private IEnumerator DealyedDeativate()
	{
		float flyTimer = 0f;
		// Steps one gameplay frame at a time until about one second of InputDeltaTime has built
		// up, then cleans up.
		while (flyTimer < 1f)
		{
			flyTimer += GameplayController.InputDeltaTime;
			yield return new WaitForGameplayFrames(1);
		}
		Cleanup();
	}

	public void TriggerFlyToNewPosition(bool isFallout, bool isAnimated)
	{
		if (isAnimated)
		{
			// A fallout flies at speed 1, so the flight takes roughly one second; other flights
			// use the mode's next coin speed.
			_flyBackSpeed = isFallout ? 1f : _gameMode.GetNextCoinSpeed();
			IsCollected = isFallout;
			CoinCollectorGameMode.SpawnPointInfo newPositionInfo = _gameMode.GetRandomCointPosition(isFallout);
			positionID  = newPositionInfo.ID;
			
			_flyTarget = newPositionInfo.position;

			_flyToTarget = true;
			_flyTimer = 0f;
			_delayedActivation = false;
			
			bezierCurveHolder.transform.parent = null;
			bezierPoints[0].position = XForm.position;
			bezierPoints[2].position = _flyTarget.Value;

			// A fallout arcs from the coin through height 1 at its own x. Otherwise the coin jumps
			// to 20 units above the target and drops through height 19.
			if(isFallout)
			{
				bezierPoints[1].position = new Vector3(XForm.position.x, 1f, 0);
			}
			else
			{
				XForm.position = new Vector3(bezierPoints[2].position.x, 20f, bezierPoints[2].position.z);
				bezierPoints[0].position = XForm.position;
				bezierPoints[1].position = new Vector3(bezierPoints[2].position.x, 19f, bezierPoints[2].position.z);
			}

			// The middle handle points up by 4 when the curve rises and down by 4 otherwise.
			if(bezierPoints[0].position.y < bezierPoints[2].position.y)
			{
				bezierPoints[1].handle2 = new Vector3(bezierPoints[1].handle2.x, 4f, bezierPoints[1].handle2.z);
			}
			else
			{
				bezierPoints[1].handle2 = new Vector3(bezierPoints[1].handle2.x, -4f, bezierPoints[1].handle2.z);
			}
		}
		else
		{
			// Without animation the coin stays in place and is marked collected, then waits for
			// the activation timeout.
			_delayedActivation = true;
			_delayedActivationTimer = 0f;
			_flyTarget = null;
			_flyToTarget = false;
			IsCollected = true;
		}
	}

	protected override void HitFalloutTrigger()
	{
		TriggerFlyToNewPosition(true, true);
	}

	public void Cleanup()
	{
		// Uses _radarDot without a null check, so SetradarDot must have been called before this
		// runs.
		gameObject.SetActive(false);
		if(bezierCurveHolder != null)
		{
            bezierCurveHolder.transform.parent = transform;
		}
		ObjectPool.ReturnObject(gameObject);

		_radarDot.Hide();

		ObjectPool.ReturnObject(_radarDot.gameObject);
	}
}
