using UnityEngine;

/// <summary>
/// Tongue special: grabs the nearest ledge anchor or opponent within range, draws a Bezier tongue
/// to it and pulls the character along the curve.
/// </summary>
public class Frog_SpecialU : CustomMoveLogic
{
	[Header ("Bezier Curve")]
	public BezierCurve tongueCurve;
	[Range (0.01f, 0.5f)]
	public float startPointHandle = 0.3f;
	[Header ("Start Point")]
	public BezierPoint startPoint;
	public BezierPoint curveEndPoint;
	public BezierPoint curveEndCurvaturePoint;
	[Header ("Curvature Point")]
	public Vector3 curvaturePointOffset = new Vector3 (1f, 1f, 0f);
	public Vector3 ledgeCurviturePointOffset = new Vector3 (1f, 0.5f, 0f);
	[Range (0.01f, 0.5f)]
	public float curvaturePointHandle = 0.2f;
	[Header ("Tongue")]
	public Transform tongueStartPosition;
	public BezierPointsMover tongueMover;
	public float flySpeed = 1f;
	public float grabRadius;
	public float ledgeGrabGradius;
	public float failGrabRadius;
	[Header ("Animation Frames")]
	public int startGrabFrame;
	public int endGrabFrame;
	public int startReturnFrame;
	public int startFlyFrame;
	public float endFlyDistance = 0.5f;
	[Header ("Custom played sounds")]
	public SoundEffect soundTongueGotEnemyAndSlurps;
	[Header ("Editor")]
	public bool debugBreakFromStart;
	public bool debugBreakFromGrabStart;
	public bool editorHasOpponent;

	private LedgeGrabAnchorPoint ledgeAnchorGrabbed;
	private FrogCharacter fCharacter;
	private MoveInfo _move;
	private bool _targetInRange;
	private bool _lastEditorHasOpponent;
	private float _flyEndPercent;
	private bool _mustRetriveTongue;
	private const float Y_OFFSET = 0.1f;
	private float _flyPositionOnCurve;

	/// <summary>
	/// True from startFlyFrame onward, only while a target is locked in range.
	/// </summary>
	public bool StartedFlying {
		get {
			return fCharacter && _move && _targetInRange && fCharacter.CurrentMove.currentFrame >= startFlyFrame;
		}
	}

	/// <summary>
	/// Ledge anchor takes priority over opponent; with neither, a point failGrabRadius ahead of the
	/// tongue in the facing direction.
	/// </summary>
	private Vector3 GrabPosition {
		get {
			if (ledgeAnchorGrabbed != null) {
				return ledgeAnchorGrabbed.PointPosition;
			}
			else if (_character.Controller.GrabVictim) {
				return GetOpponentGrabPosition (_character.Controller.GrabVictim);
			}
			else {
				return tongueStartPosition.position + Vector3.right * _character.DirectionSign * failGrabRadius;
			}
		}
	}

	/// <summary>
	/// A disabled victim counts as no target unless a ledge anchor is held.
	/// </summary>
	private bool TargetExists {
		get {
			return (_character.Controller.GrabVictim != null && _character.Controller.GrabVictim.enabled || ledgeAnchorGrabbed != null);
		}
	}

	private void OnDrawGizmosSelected ()
	{
		//draw the attack reach
		Gizmos.color = Color.gray;
		if (tongueStartPosition) {
			Gizmos.DrawWireSphere (GetCurrentTonguePosition (), grabRadius);
		}

		//only update the curve in editor and when a reference is set. Not inside a method,
		//to make sure it's executed when something is selected
		if (!Application.isPlaying && tongueCurve) {
			if (startPoint && tongueStartPosition) {
				startPoint.transform.position = GetCurrentTonguePosition ();
			}
			UpdateEndCurvaturePoint ();
			UpdateStartHandle ();
			if (_lastEditorHasOpponent != editorHasOpponent) {
				if (tongueCurve) {
					tongueCurve.SetDirty ();
				}
				_lastEditorHasOpponent = editorHasOpponent;
			}
		}
	}

	private void Update ()
	{
		// After the move ends, the tongue shrinks by 10 curve units per second; e.g. a full tongue
		// at 1.0 is gone in 0.1 s, then the curve is hidden.
		if (_mustRetriveTongue) {
			if (tongueMover.endPercent > tongueMover.startPercent) {
				if (!StartedFlying) {
					//update the start point handle
					if (startPoint) {
						startPoint.transform.position = GetCurrentTonguePosition ();
					}
					UpdateStartHandle ();
				}

				tongueMover.endPercent -= 10f * Time.deltaTime;
				if (tongueMover.endPercent < tongueMover.startPercent) {
					tongueMover.endPercent = tongueMover.startPercent;
				}
				tongueMover.UpdatePoints ();
			}
			else {
				tongueCurve.gameObject.SetActive (false);
			}
		}
	}

	public override void Initialize (BrawlerCharacter bc)
	{
		base.Initialize (bc);
		fCharacter = bc as FrogCharacter;
		if (tongueCurve) {
			tongueCurve.gameObject.SetActive (false);
		}
	}

	public override void OnMoveStart (CurrentMoveInfo currentMove)
	{
		base.OnMoveStart (currentMove);
		if (!tongueStartPosition) {
			return;
		}
		_move = currentMove.Move;
		// Reset per move so state from a previous tongue attack does not leak in.
		_flyPositionOnCurve = 0f;
		_flyEndPercent = 1f;
		_mustRetriveTongue = false;
		if (tongueCurve) {
			//we do it in this way because if we parent the whole gameobject we gonna also move everything and the offsets will be messed up
			tongueCurve.transform.SetParent (null, true);
			tongueCurve.gameObject.SetActive (false);
		}
		if (tongueMover) {
			tongueMover.startPercent = 0f;
			tongueMover.endPercent = 0f;
		}
	}

	private void CheckLickAchievement ()
	{
		if (_character.Controller.GrabVictim != null && _character.Controller.GrabVictim is FrogCharacter) {
			fCharacter.InclementFrogAirLickCount ();
		}
	}

	private void FindLedgeAnchors ()
	{
		// Cleared first so an early return leaves no stale range lock.
		_targetInRange = false;
		if (!LedgeGrabPermited ()) {
			return;
		}

		//find the nearest ledge anchor position
		float distanceSoFar = float.MaxValue;
		LedgeGrabAnchorPoint anchorPoint = null;
		Vector3 opponentPos = GetCurrentTonguePosition ();
		// Compare on the z = 0 plane; anchors are assumed to lie on it.
		opponentPos.z = 0f;
		for (int i = 0, l = GameplayController.Instance.LedgeGrabPoints.Count; i < l; i++) {
			Vector3 pos = GameplayController.Instance.LedgeGrabPoints [i].PointPosition;
			float distance = (pos - opponentPos).sqrMagnitude;
			// Only anchors above the head count, so the tongue never pulls down to a ledge.
			if (distance < distanceSoFar && _character.Movement.HeadHeight < pos.y) {
				distanceSoFar = distance;
				anchorPoint = GameplayController.Instance.LedgeGrabPoints [i];
			}
		}

		if (anchorPoint != null) {
			// Squared distance is compared to squared radius to skip a square root.
			_targetInRange = distanceSoFar < ledgeGrabGradius * ledgeGrabGradius;
			if (_targetInRange) {
				ledgeAnchorGrabbed = anchorPoint;
				// Stamps the time so another ledge tongue is refused until the character lands or
				// ledge-grabs again.
				fCharacter.LastLedgeTongueRecoveryAt = GameplayController.Instance.GameplayTime;
			}
		}
	}

	private bool LedgeGrabPermited ()
	{
		// One ledge tongue per airtime: allowed after a landing or ledge grab newer than the last
		// use, or when neither has happened (both still 0).
		return fCharacter.LastLedgeTongueRecoveryAt < fCharacter.Movement.LastLandedAt
		|| fCharacter.LastLedgeTongueRecoveryAt < fCharacter.Movement.LastLedgeGrabAt
		|| (fCharacter.LastLedgeTongueRecoveryAt == 0 && fCharacter.Movement.LastLandedAt == 0);
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate (currentMove);

		//Find opponent only in these conditions, since we can't change the target while moving it. Note:
		//must not redo the whole search before starting, since the character may be outside the stage and it is fake grabbing.
		if (currentMove.currentFrame < startGrabFrame) {
			//Search for nearby players and find if anyone is hittable and the nearest one. After finding one
			//do not search for new targets since it is locked. But, if there are no valid targets, search
			//always since we need to update the pose through mouse movement
			if (!TargetExists || !_targetInRange) {
				//try to find ledges only when not on the ground, or when character is completely free again (at start)
				if (!_character.Movement.State.GroundRayConnected) {
					FindLedgeAnchors ();
					if (!_targetInRange) {
						FindOpponent ();
					}
				}
				else {
					FindOpponent ();
				}
				if (_targetInRange) {
					//air movement recovery
					_character.Movement.enabled = false;
					if (_character.Movement.State.IsGrounded) {
						// Using the tongue from the ground spends a jump.
						_character.BehaviourState.AvailableJumps--;
					}
					CheckLickAchievement ();
				}

				//update the pose only if we didn't lock the target yet
				if (TargetExists) {
					// Flip when the target lies on the other side of the character's x.
					if (Mathf.Sign (GrabPosition.x - _character.Movement.DesiredPosition.x) != _character.DirectionSign) {
						//invert the character to his desired side
						_character.Flip ();
					}
				}
			}
		}

		//Opponent selected, time to fly and do the max attack!
		if (currentMove.currentFrame == startGrabFrame) {
			StartOpponentGrab ();
		}

		//update the character direction to the target and the update pose
		if (_character && !StartedFlying) {
			// Before flying, the pose blend tracks the angle to the grab point every frame.
			SetCharacterRotation (GrabPosition - _character.Movement.CurrentPosition, true);
		}

		//Update the end pin so the character draws the tongue to it
		if (currentMove.currentFrame >= startGrabFrame) {
			UpdateOpponentGrab (currentMove.currentFrame);
		}

		//kill the current move if we lost the opponent or he is disabled
		if (_character.Controller.GrabVictim && !_character.Controller.GrabVictim.enabled) {
			// A disabled victim ends the move immediately.
			_character.KillCurrentMove (null, false);
		}
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd (oldMove, nextMove);
		if (!tongueStartPosition) {
			return;
		}

		//recovery character movement
		_character.Movement.enabled = true;
		if (tongueCurve && IsTongueOpened ()) {
			//time to prepare the stage to retrive the tongue
			_mustRetriveTongue = true;

			//move it back to the character, otherwise the next curves would be wrong
			tongueCurve.transform.SetParent (_character.transform, true);

			//release the opponent
			if (StartedFlying) {
				//move the heros to the opponent place if is a floating attack.
				//We actually don't move him, we get the opponent position and snap him to the height
				_character.ResetForces (true, true);
				if (_character.Controller.GrabVictim != null) {
					Vector3 pos = _character.Movement.CurrentPosition;
					float opponentY = _character.Controller.GrabVictim.Movement.DesiredPosition.y;

					// Only snap upward to the victim's height; never pulled down.
					if (opponentY > pos.y) {
						pos.y = opponentY;
						_character.Movement.SetPosition (pos, true);
					}
				}
			}
		}
		// Victim cleared even when the tongue never opened.
		_character.Controller.GrabVictim = null;
		_move = null;

		//ledges
		if (nextMove != null && ledgeAnchorGrabbed) {
			//check if the move is linked
			bool linked = false;
			// Enter a ledge grab only if the next move is one of the old move's linkable moves; a
			// move reached any other way leaves the anchor unused.
			for (int i = 0; i < oldMove.frameLinks.Length; i++) {
				for (int j = 0; j < oldMove.frameLinks[i].linkableMoves.Length; j++) {
					if (nextMove.moveName == oldMove.frameLinks [i].linkableMoves [j].moveName) {
						linked = true;
						break;
					}
				}
			}

			if (linked) {
				_character.Controller.EnterLedgeGrab (ledgeAnchorGrabbed);
			}
		}
		ledgeAnchorGrabbed = null;
	}

	public override bool CustomMoveLinkCondition (CurrentMoveInfo currentMove, FrameLink frameLink)
	{
		if (TargetExists && _targetInRange) {
			// With a locked target the link waits until the fly reaches its end fraction;
			// otherwise links open at startReturnFrame.
			return _flyPositionOnCurve >= _flyEndPercent;
		}

		if (currentMove.currentFrame >= startReturnFrame) {
			return true;
		}
		return false;
	}

	private void FindOpponent ()
	{
		//Find the nearest one.
		var controllers = GameplayController.Instance.CharacterControllers;
		float distanceSoFar = float.MaxValue;
		// Cleared before the search so an empty result leaves no old victim.
		_character.Controller.GrabVictim = null;
		Vector3 distanceToGrabPosition = Vector3.zero;
		for (int i = 0, l = controllers.Count; i < l; i++) {
			BrawlerCharacterController bcc = controllers [i];
			if (GameplayController.Instance.CanHit (_character, bcc.Character, false) &&
			    !bcc.Character.BehaviourState.InMeteor) {
				distanceToGrabPosition = GetOpponentVector (bcc.Character);
				float distance = distanceToGrabPosition.sqrMagnitude;
				if (distanceSoFar > distance) {
					distanceSoFar = distance;
					_character.Controller.GrabVictim = bcc.Character;
				}
			}
		}

		//for lengthening
		_targetInRange = false;
		if (_character.Controller.GrabVictim) {
			//pull only if the distance from the head is lower than the grab radius
			_targetInRange = distanceSoFar <= grabRadius * grabRadius;
		}
	}

	private Vector3 GetOpponentVector (BrawlerCharacter opponent)
	{
		return GetOpponentGrabPosition (opponent) - GetCurrentTonguePosition ();
	}

	private Vector3 GetOpponentGrabPosition (BrawlerCharacter opponent)
	{
		// Falls back to the body position when there is no neck transform.
		Vector3 pos = opponent.Movement.CurrentPosition;
		if (opponent.charNeck) {
			pos = opponent.charNeck.position;
		}
		pos.z = 0f;
		return pos;
	}

	private void PlaySFXEnemyGrabbed ()
	{
		if (soundTongueGotEnemyAndSlurps.SoundClip != null) {
			Singleton<AudioManager>.Instance.PlayCharacterSound (_character, soundTongueGotEnemyAndSlurps, null);
		}
	}

	#region BEZIER_CURVES

	private void StartOpponentGrab ()
	{
		if (tongueCurve) {
			tongueCurve.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Updates the opponent grab. Will only flip the animation when we hit the selected target, else, the tongue hits nothing
	/// </summary>
	private void UpdateOpponentGrab (int currentFrame)
	{
		//update the start point handle
		if (!StartedFlying) {
			startPoint.transform.position = GetCurrentTonguePosition ();
			UpdateStartHandle ();
		}
		//update the end point to the enemy's position or to a nearby point in the same direction
		if (curveEndPoint) {
			Vector3 pos = GrabPosition;
			if (_targetInRange) {
				curveEndPoint.transform.position = pos;
			}
			else {
				// Out of range: tongue extends failGrabRadius toward the target and stops short.
				Vector3 startPointPos = startPoint.transform.position;
				Vector3 distanceVector = pos - startPointPos;
				distanceVector.Normalize ();
				curveEndPoint.transform.position = startPointPos + distanceVector * failGrabRadius;
			}
		}

		//update the end handle to the selected enemy's position
		UpdateEndCurvaturePoint ();

		//update the curve
		tongueCurve.SetDirty ();

		//if the attack matches the attack animation start, update the mover to the tongue hit frame until we get the target
		//could be false if we swap the animation attack
		if (tongueMover) {
			//update the tongue position
			if (currentFrame <= endGrabFrame) {
				tongueMover.startPercent = 0f;
				// Tongue grows linearly over the grab frames; e.g. start 10, end 20, frame 15
				// gives 0.5.
				tongueMover.endPercent = (float)(currentFrame - startGrabFrame) / (float)(endGrabFrame - startGrabFrame);
			}
			tongueMover.UpdatePoints ();
		}

		//if we are flying, update the start handle to the tongue position and the
		//curve lenghts to the opponent direction, and then move the stage to doing the floating move
		if (StartedFlying) {
			//init the fly
			if (currentFrame == startFlyFrame) {
				PlaySFXEnemyGrabbed ();
				_flyPositionOnCurve = 0f;
				// Stop endFlyDistance before the target; e.g. length 5 and distance 0.5 gives 0.9.
				_flyEndPercent = (tongueCurve.length - endFlyDistance) / tongueCurve.length;
				//recovery movement, so the character doesn't get directed to the grabbers direction
				_character.Movement.State.IsCollidingBelow = false;
				_character.Movement.State.OnPlatformEdgeRight = false;
				_character.Movement.State.OnPlatformEdgeLeft = false;
			}

			//flyging
			_flyPositionOnCurve += flySpeed * GameplayController.InputDeltaTime;
			if (_flyPositionOnCurve <= _flyEndPercent) {
				if (tongueMover) {
					tongueMover.startPercent = _flyPositionOnCurve;
				}
				//get the position from the curve and update the position
				Vector3 newPos = tongueCurve.GetPointAt (_flyPositionOnCurve);
				Vector3 offset = (GetCurrentTonguePosition () - _character.Movement.CurrentPosition);
				// Subtract the tongue offset so the tongue origin, not the character pivot, rides
				// the curve.
				Vector3 correctedPos = newPos - offset;
				correctedPos.z = 0f;
				_character.Movement.SetPosition (correctedPos, true);
			}
		}
	}
	#endregion

	#region AUX POINT UPDATERS
	private void UpdateStartHandle ()
	{
		if (startPoint) {
			// Handle length scales with the curve length, keeping the shape when the target
			// distance changes.
			float startPointHandleDistance = startPointHandle * tongueCurve.length;
			Vector3 direction = tongueStartPosition.forward;
			startPoint.globalHandle2 = startPoint.transform.position + direction * startPointHandleDistance;
		}
	}

	private void UpdateEndCurvaturePoint ()
	{
		if (startPoint && curveEndCurvaturePoint && curveEndPoint) {
			Vector3 directionToOpponent = curveEndPoint.transform.position - startPoint.transform.position;
			directionToOpponent.Normalize ();
			directionToOpponent.z = 0f;

			Vector3 pos = Vector3.zero;
			if (ledgeAnchorGrabbed != null) {
				// Curvature point sits on the ledge's open side, opposite its direction sign.
				pos = curveEndPoint.transform.position + new Vector3 (-Mathf.Sign ((float)ledgeAnchorGrabbed.direction) * ledgeCurviturePointOffset.x, ledgeCurviturePointOffset.y);
			}
			else if ((Application.isPlaying && TargetExists && _targetInRange) || (!Application.isPlaying && editorHasOpponent)) {
				pos = curveEndPoint.transform.position + new Vector3((_character ? _character.DirectionSign : 1f) * curvaturePointOffset.x, curvaturePointOffset.y);
			}
			else {
				// No target: place it one unit back along the tongue so the end stays nearly
				// straight.
				pos = curveEndPoint.transform.position - directionToOpponent;
			}

			curveEndCurvaturePoint.transform.position = pos;
			curveEndCurvaturePoint.globalHandle2 = pos + directionToOpponent * curvaturePointHandle * tongueCurve.length;
		}
	}
	#endregion

	#region OTHER METHODS
	private void SetCharacterRotation (Vector3 directionVector, bool updatePose)
	{
		float angle = Vector3.Angle (directionVector, _character.DirectionSign * Vector3.right);
		// Vector3.Angle is 0 to 180; aiming below the horizon maps to 180 to 360 so up and down
		// are told apart.
		if (directionVector.y < -0.001f) {
			angle = 360f - angle;
		}
		_character.MecanimHelper.SetMoveBlendParam (angle, updatePose);
	}

	public Vector3 GetCurrentTonguePosition ()
	{
		return tongueStartPosition.transform.position;
	}

	public bool IsTongueOpened ()
	{
		if (tongueMover) {
			return tongueMover.endPercent > tongueMover.startPercent;
		}
		return false;
	}
	#endregion
}
