/*
 * Runs a tongue move that grabs either a hostile projectile or a ledge anchor, then pulls the
 * projectile in or flies the character to the anchor. Before startGrabFrame each update searches
 * for a target. At startGrabFrame the Bezier tongue is shown and extends until endGrabFrame. From
 * startFlyFrame a target in range is reeled along the curve at a speed that ends with the move.
 * The curve is unparented during the move and reparented at its end so Update can retract it. Move
 * links are held back until the fly finishes, and a ledge grab is entered at move end if the next
 * move is a linked one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Cameo_ProjectileCapture : CustomMoveLogic {

	[Header("Bezier Curve")]
	public BezierCurve tongueCurve;
	[Header("Start Point")]
	[Range(0.01f, 0.5f)] public float startPointHandle = 0.3f;
	public BezierPoint startPoint;
	[Header("End Point")]
	public BezierPoint curveEndPoint;
	[Header("Tongue")]
	public Transform tongueStartPosition;
	public BezierPointsMover tongueMover;
	/// <summary>
	/// grabRadius limits projectile capture, ledgeGrabGradius limits ledge anchors, and
	/// failGrabRadius is how far the tongue reaches when nothing is in range.
	/// </summary>
	public float grabRadius;
	public float ledgeGrabGradius;
	public float failGrabRadius;
	[Header("Animation Frames")]
	public int startGrabFrame;
	public int endGrabFrame;
	public int startReturnFrame;
	public int startFlyFrame;
	public float flySpeed = 1f;
	public float endFlyDistance = 0.5f;
	[Header("Custom played sounds")]
	public SoundEffect soundProjectileCapture;
	[Header("Editor")]
	public bool debugBreakFromGrabStart;
	public bool editorHasOpponent;
	public bool debugEnableParticle;
	public ProjectileController testProjectile;

	/// <summary>
	/// Only CatchAngleRangeMax limits a catch: Vector3.Angle returns 0..180, so any angle passes
	/// the Min test at its default of -40.
	/// </summary>
	public float CatchAngleRangeMax = 60f;
	public float CatchAngleRangeMin = -40f;

	/// <summary>
	/// Holds at most one target: a projectile or a ledge anchor. GrabPosition checks the anchor
	/// first.
	/// </summary>
	ProjectileController _capturedProjectile;
	LedgeGrabAnchorPoint ledgeAnchorGrabbed;
	CameoCharacter cameoCharacter;
	MoveInfo _move;
	bool _targetInRange;
	bool _lastEditorHasOpponent;
	/// <summary>
	/// Fly progress and its end point are both fractions of the curve (0..1). actualFlySpeed is
	/// progress per second.
	/// </summary>
	float _flyEndPercent;
	bool _mustRetriveTongue;

	float _flyPositionOnCurve;
	bool _lostProjectile;
	float actualFlySpeed;

	/// <summary>
	/// True once a move is running, a target is in range and the frame has reached startFlyFrame.
	/// _move is null outside the move, so this stays false after OnMoveEnd.
	/// </summary>
	public bool CaptureStarted {
		get {
			if(cameoCharacter && _move && _targetInRange && cameoCharacter.CurrentMove.currentFrame >= startFlyFrame) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Falls back to the character's own victim grab point when there is no target, so aiming and
	/// the failed-reach direction still have a point.
	/// </summary>
	Vector3 GrabPosition {
		get { 
			if(ledgeAnchorGrabbed != null) {
				return ledgeAnchorGrabbed.PointPosition;
			}else if(_capturedProjectile){ 
				return _capturedProjectile.transform.position;
			}else {
				return cameoCharacter.HitBoxesScript.GetBodyPartPosition(BodyPart.grabPointVictim);
			}
		}
	}

	/// <summary>
	/// A projectile counts only while its component is enabled; an anchor counts whenever one is
	/// set.
	/// </summary>
	bool TargetExists {
		get {
			return (_capturedProjectile != null && _capturedProjectile.enabled) || ledgeAnchorGrabbed != null;
		}
	}

	/// <summary>
	/// Retracts a still-open tongue after the move ends at 10 curve-lengths per second, clamped at
	/// startPercent. The curve is disabled once fully retracted.
	/// </summary>
	void Update() {
		if(_mustRetriveTongue == true) {
			if(tongueMover.endPercent > tongueMover.startPercent) {
				// Before a capture starts, the tongue base keeps following the mouth while
				// retracting.
				if(CaptureStarted == false) {
					if(startPoint) {
						startPoint.transform.position = GetCurrentTonguePosition();
					}
					UpdateStartHandle();
				}
				tongueMover.endPercent -= (10f * Time.deltaTime);
				if(tongueMover.endPercent < tongueMover.startPercent) {
					tongueMover.endPercent = tongueMover.startPercent;
				}

				tongueMover.UpdatePoints();
			}else {
				tongueCurve.gameObject.SetActive(false);
			}
		}
	}

	public override void Initialize (BrawlerCharacter bc) {
		base.Initialize (bc);
		// A failed cast leaves cameoCharacter null. CaptureStarted then stays false, and
		// LedgeGrabPermited would fail on first use.
		cameoCharacter = bc as CameoCharacter;
		if(tongueCurve) {
			tongueCurve.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// All resets are skipped when tongueStartPosition is unset.
	/// </summary>
	public override void OnMoveStart (CurrentMoveInfo currentMove) {
		base.OnMoveStart (currentMove);
		if(tongueStartPosition) {
			_lostProjectile = false;
			_move = currentMove.Move;
			_flyPositionOnCurve = 0f;
			_flyEndPercent = 1f;
			_mustRetriveTongue = false;
			// Returns the curve end to local height 0.7 before it is moved again.
			curveEndPoint.transform.localPosition = new Vector3(curveEndPoint.transform.localPosition.x, 0.7f, curveEndPoint.transform.localPosition.z);
			tongueCurve.transform.position = _character.XFrom.position;

			if(tongueCurve) {
				// Detaching with world position kept lets the tongue stay where it is drawn
				// instead of moving with the character.
				tongueCurve.transform.SetParent(null, true);
				tongueCurve.gameObject.SetActive(false);
			}
			if(tongueMover) {
				tongueMover.startPercent = 0f;
				tongueMover.endPercent = 0f;
			}
		}
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate (currentMove);

		// The search runs each frame before startGrabFrame until a target is both present and in
		// range. In the air, ledge anchors are tried first, and projectiles only if no anchor is
		// in range. On the ground only projectiles are searched.
		if(currentMove.currentFrame < startGrabFrame) {
			if( !TargetExists || !_targetInRange) {
				if(_character.Movement.State.GroundRayConnected == false) {
					FindLedgeAnchors();
					if(_targetInRange == false) {
						FindProjectile();
					}
				}else {
					FindProjectile();
				}
			}
		}

		if(currentMove.currentFrame == startGrabFrame) {
			StartOpponentGrab();
		}

		// Until the capture starts, the character's blend angle keeps tracking the grab position.
		if(_character && !CaptureStarted && TargetExists) {
			SetCharacterRotation(GrabPosition - _character.Movement.CurrentPosition, true);
		}

		if(currentMove.currentFrame >= startGrabFrame) {
			UpdateProjectileGrab(currentMove.currentFrame, currentMove.totalFrames);
		}

	}


	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove) {
		base.OnMoveEnd (oldMove, nextMove);
		if(tongueStartPosition) {
			// A tongue still extended at move end is reparented to the character and left for
			// Update to retract.
			if(tongueCurve && IsTongueOpened()) {
				_mustRetriveTongue = true;
				tongueCurve.transform.SetParent(_character.transform, true);
			}
			// A captured projectile that is no longer active is finished here if the move ends
			// before it is.
			if(CaptureStarted && _capturedProjectile && _capturedProjectile.ProjectileActive == false) {
				_capturedProjectile.CapturedFinished();
			}
			_capturedProjectile = null;
			_move = null;

			// The ledge grab is entered only if nextMove appears by name among the old move's
			// frame-link moves.
			if(nextMove != null && ledgeAnchorGrabbed) {
				bool isOldAir = false;
				for(int i =0; i < oldMove.frameLinks.Length; i++) {
					for(int y =0; y < oldMove.frameLinks[i].linkableMoves.Length; y++) {
						if(nextMove.moveName == oldMove.frameLinks[i].linkableMoves[y].moveName) {
							isOldAir = true;
							break;
						}
					}
				}
				if(isOldAir) {
					_character.Controller.EnterLedgeGrab(ledgeAnchorGrabbed);
				}
			}
			ledgeAnchorGrabbed = null;
		}
	}

	/// <summary>
	/// With a target in range, links open only when the fly reaches its end. Otherwise they open
	/// from startReturnFrame.
	/// </summary>
	public override bool CustomMoveLinkCondition (CurrentMoveInfo currentMove, FrameLink frameLink) {
		if(TargetExists) {
			if(_targetInRange) {
				return _flyPositionOnCurve >= _flyEndPercent;
			}else if(currentMove.currentFrame >= startReturnFrame) {
				return true;
			}
		}else {
			if(ledgeAnchorGrabbed != null) {
				return false;
			}else if(currentMove.currentFrame >= startReturnFrame) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps the nearest projectile that passes the angle and ownership checks, even beyond
	/// grabRadius. _targetInRange records whether it is within reach. Example: a grabRadius of 3
	/// needs a squared distance of 9 or less.
	/// </summary>
	void FindProjectile() {
		List<ProjectileController> projList = GameplayController.Instance.Projectiles;
		float minDist = float.MaxValue;
		_capturedProjectile = null;
		if(projList.Count > 0) {
			for(int i = 0; i < projList.Count; i++) {
				float dist = IsProjectileInRange(projList[i]);
				// dist is -1 for rejected projectiles, and a distance of exactly zero is also
				// skipped.
				if(dist > 0 && minDist > dist) {
					minDist = dist;
					_capturedProjectile = projList[i];
				}
			}
		}
		_targetInRange = false;
		if(_capturedProjectile){
			_targetInRange = minDist <= ( grabRadius * grabRadius );
		}
	}

	/// <summary>
	/// Picks the nearest anchor that is above head height and whose direction from the tongue is
	/// within 95 degrees of facing. It counts only inside ledgeGrabGradius. A hit stores the anchor
	/// and stamps the recovery time, which LedgeGrabPermited then checks.
	/// </summary>
	void FindLedgeAnchors() {
		_targetInRange = false;
		if(LedgeGrabPermited()) {
			float minDist = float.MaxValue;
			LedgeGrabAnchorPoint ledgeAnchor = null;
			Vector3 forwardVector = new Vector3(_character.DirectionSign, 0, 0);
			Vector3 tonguePos = GetCurrentTonguePosition();
			// Z is flattened so the distance and angle to anchors are measured in the 2D play
			// plane.
			tonguePos.z = 0f;
			for(int i = 0; i < GameplayController.Instance.LedgeGrabPoints.Count; i++) {
				Vector3 pointPos = GameplayController.Instance.LedgeGrabPoints[i].PointPosition;
				Vector3 pointVector = pointPos - tonguePos;
				float sqrMag = Vector3.SqrMagnitude( pointVector );
				float signedAngle = Vector3.SignedAngle(forwardVector, pointVector, Vector3.forward);
				if(sqrMag < minDist && signedAngle > -95f && signedAngle < 95f && _character.Movement.HeadHeight < pointPos.y) {
					minDist = sqrMag;
					ledgeAnchor = GameplayController.Instance.LedgeGrabPoints[i];
				}
			}

			if(ledgeAnchor != null) {
				_targetInRange = minDist < (ledgeGrabGradius * ledgeGrabGradius);
				if(_targetInRange) {
					ledgeAnchorGrabbed = ledgeAnchor;
					cameoCharacter.LastLedgeTongueRecoveryAt = GameplayController.Instance.GameplayTime;
				}
			}
		}
	}

	/// <summary>
	/// One tongue ledge recovery per airtime: a new one is allowed only after a later landing or
	/// ledge grab, or if neither recovery nor landing has ever been stamped.
	/// </summary>
	bool LedgeGrabPermited() {
		return ( cameoCharacter.LastLedgeTongueRecoveryAt < cameoCharacter.Movement.LastLandedAt || cameoCharacter.LastLedgeTongueRecoveryAt < cameoCharacter.Movement.LastLedgeGrabAt || (cameoCharacter.LastLedgeTongueRecoveryAt == 0 && cameoCharacter.Movement.LastLandedAt == 0) );
	}

	/// <summary>
	/// Returns the squared distance from the tongue base to the projectile, or -1 if the projectile
	/// is inactive, not capturable, not hittable by this character, or outside CatchAngleRangeMax
	/// from XFrom forward.
	/// </summary>
	float IsProjectileInRange(ProjectileController projectile) {
		if(projectile.enabled && projectile.ProjectileActive && projectile.cameoCapturedType != CameoCapturedProjectileType.none && GameplayController.Instance.CanHit(_character, projectile.Owner, false)) {
			Vector3 enemyVector = projectile.transform.position - GetCurrentTonguePosition();
			float angle = Vector3.Angle(_character.XFrom.forward, enemyVector);
			if(angle < CatchAngleRangeMax && angle > CatchAngleRangeMin) {
				return Vector3.SqrMagnitude(enemyVector);
			}
		}
		return -1f;
	}

	Vector3 GetOpponentVector(BrawlerCharacter opponent) {
		return GetOpponentGrabPosition(opponent) - GetCurrentTonguePosition();
	}

	/// <summary>
	/// Uses the opponent's neck if it has one, otherwise its position, with z set to zero.
	/// </summary>
	Vector3 GetOpponentGrabPosition(BrawlerCharacter opponent) {
		Vector3 position = opponent.Movement.CurrentPosition;
		if(opponent.charNeck) {
			position = opponent.charNeck.position;
		}
		position.z = 0f;
		return position;
	}

	void PlaySFXEnemyGrabbed() {
		if(soundProjectileCapture.SoundClip != null) {
			Singleton<AudioManager>.Instance.PlayCharacterSound(_character, soundProjectileCapture);
		}
	}

	void StartOpponentGrab() {
		if(tongueCurve) {
			tongueCurve.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Before the capture, the held projectile is checked again: one that leaves range is dropped
	/// and marked lost, and one that turns inactive is dropped. The tongue base stays on the mouth.
	/// </summary>
	void UpdateProjectileGrab(int currentFrame, int moveTotalFrames) {

		if(CaptureStarted == false) {
			if(_targetInRange && _capturedProjectile) {
				_targetInRange = IsProjectileInRange(_capturedProjectile) > 0f;
				if(!_targetInRange) {
					_capturedProjectile = null;
					_lostProjectile = true;
				}
			}
			if(_targetInRange && _capturedProjectile && _capturedProjectile.ProjectileActive == false) {
				_capturedProjectile = null;
				_targetInRange = false;
			}

			startPoint.transform.position = GetCurrentTonguePosition();
			UpdateStartHandle();
		}

		// In range, the tip sits on the target. Otherwise it reaches failGrabRadius toward
		// GrabPosition. Example: a radius of 2 puts the tip 2 units from the base. Once a
		// projectile is lost, the tip stops moving.
		if(curveEndPoint) {
			Vector3 opponentPos = GrabPosition;
			if(_targetInRange) {
				curveEndPoint.transform.position = opponentPos;
			}else if(_lostProjectile == false) {
				Vector3 curveStartPos = startPoint.transform.position;
				Vector3 opponentVector = opponentPos - curveStartPos;
				opponentVector.Normalize();
				curveEndPoint.transform.position = curveStartPos + opponentVector * failGrabRadius;
			}
		}

		tongueCurve.SetDirty();

		if(tongueMover) {
			if(currentFrame <= endGrabFrame) {
				tongueMover.startPercent = 0;
				// The tongue grows linearly across the grab frames. Example: startGrabFrame 5,
				// endGrabFrame 15, frame 10 gives 0.5.
				tongueMover.endPercent = (float)(currentFrame - startGrabFrame) / (float)(endGrabFrame - startGrabFrame);
			}
			tongueMover.UpdatePoints();
		}

		if(CaptureStarted) {

			if(currentFrame == startFlyFrame) {
				PlaySFXEnemyGrabbed();
				_flyPositionOnCurve = 0f;
				// If grabRadius is at least the curve length, the fly stops at length/grabRadius.
				// Example: radius 4 and length 3 give 0.75.
				if(grabRadius < tongueCurve.length) {
					_flyEndPercent = 1f;
				}else {
					_flyEndPercent = 1f - ((grabRadius - tongueCurve.length) / grabRadius);
				}
				// Sets the speed so the fly ends on the move's last frame. Example: 20 frames left
				// at 1/60 s and an end of 0.75 give 2.25 per second, or 0.0375 per frame.
				actualFlySpeed = _flyEndPercent / (float)((moveTotalFrames - currentFrame) * GameplayController.InputDeltaTime);
				_character.Movement.State.OnPlatformEdgeRight = false;
				_character.Movement.State.OnPlatformEdgeLeft = false;
				if(_capturedProjectile) {
					cameoCharacter.CapturedProjectileType = _capturedProjectile.cameoCapturedType;
					_capturedProjectile.CapturedStarted();
				}
			}


			_flyPositionOnCurve += actualFlySpeed * GameplayController.InputDeltaTime;
			if(_flyPositionOnCurve <= _flyEndPercent) {
				// A projectile rides the shrinking tongue tip back to the mouth.
				if(_capturedProjectile) {
					if(tongueMover) {
						tongueMover.startPercent = 0;
						tongueMover.endPercent = 1f - (_flyPositionOnCurve / _flyEndPercent);
						tongueMover.UpdatePoints();
					}
					_capturedProjectile.SetPosition(tongueCurve.GetPointAt(tongueMover.endPercent));
				}else {
					if(tongueMover) {
						tongueMover.startPercent = _flyPositionOnCurve;
					}
					Vector3 pos = tongueCurve.GetPointAt(_flyPositionOnCurve);
					Vector3 charVector = _character.Movement.CurrentPosition - GetCurrentTonguePosition();
					pos += charVector;
					pos.z = 0f;
					_character.Movement.SetPosition(pos, true);
				}
			}else if(_capturedProjectile && _capturedProjectile.ProjectileActive == false){
				_capturedProjectile.CapturedFinished();
				_capturedProjectile = null;
			}
		}
	}

	void UpdateStartHandle() {
		if(startPoint) {
			// Example: a handle of 0.3 on a curve 5 long puts the handle 1.5 units along the
			// tongue origin's forward.
			float finalHandle = startPointHandle * tongueCurve.length;
			Vector3 forward = tongueStartPosition.forward;
			startPoint.globalHandle2 = startPoint.transform.position + (forward * finalHandle);
		}
	}

	/// <summary>
	/// Vector3.Angle gives 0..180 from the facing axis. Downward directions are mirrored to
	/// 180..360, so facing right with (1, -1) gives 315.
	/// </summary>
	void SetCharacterRotation(Vector3 directionVector, bool updatePose) {
		float angle = Vector3.Angle(directionVector, (_character.DirectionSign * Vector3.right));
		if(directionVector.y < -0.001f){
			angle = 360f - angle;
		}
		_character.MecanimHelper.SetMoveBlendParam(angle, updatePose);
	}

	public Vector3 GetCurrentTonguePosition() {
		return tongueStartPosition.transform.position;
	}

	public bool IsTongueOpened() {
		if(tongueMover) {
			return tongueMover.endPercent > tongueMover.startPercent;
		}
		return false;
	}
}
