/*
 * Drives the aiming blend of an air dash and allows it only once per landing. Starting the move
 * stamps the dash time. Ending it on the ground stamps the landing time, and the entry condition
 * compares the two stamps. Each update after the base logic turns stick input into an angle
 * relative to the facing side and feeds it to the move blend parameter.
 */
using UnityEngine;

public class AirDashMove : SimpleCustomMoveLogic {

	Vector2 lastDirection;

	public override void OnMoveStart (CurrentMoveInfo currentMove) {
		_character.Movement.LastDashAt = GameplayController.Instance.GameplayTime;
		base.OnMoveStart (currentMove);
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove) {
		if(_character.Movement.State.IsGrounded) {
			_character.Movement.LastLandedAt = GameplayController.Instance.GameplayTime;
		}
		base.OnMoveEnd (oldMove, nextMove);
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate (currentMove);
		RotateCharacter(_character.Controller.CurrentHorizontalInput, _character.Controller.CurrentVerticalInput);
	}

	public override bool CustomEntryCondition (MoveInfo move) {
		// The dash may start only if a landing is newer than the last dash, or if neither has
		// happened yet (both still zero). A second dash in the same airtime fails because
		// LastDashAt is then the newer stamp.
		return ( (_character.Movement.LastLandedAt > _character.Movement.LastDashAt) || (_character.Movement.LastLandedAt == 0 && _character.Movement.LastDashAt == 0) );
	}

	void RotateCharacter(float horizontalInput, float verticalInput) {
		Vector2 referenceDirection = _character.IsFacingRight ? Vector2.right : Vector2.left;
		Vector2 directionVector = new Vector2(horizontalInput, verticalInput);
		// A squared length under 0.2 (a stick magnitude under about 0.45) counts as no input, so
		// the previous direction is kept and the blend does not snap back.
		if(directionVector.sqrMagnitude < 0.2f) {
			directionVector = lastDirection;
		}

		Quaternion quaternion = Quaternion.identity;
		// When facing left the rotation is taken the other way, so "forward and up" gives a
		// positive angle on both sides.
		if(_character.IsFacingRight) {
			quaternion = Quaternion.FromToRotation(referenceDirection, directionVector);
		}else {
			quaternion = Quaternion.FromToRotation(directionVector, referenceDirection);
		}
		float xScreenAlignedDirection = quaternion.eulerAngles.z;
		// Angles from 315 to 360 are moved to -45..0, so a slightly downward aim blends as a small
		// negative value. Example: input (1, -0.5) facing right gives about 333.4, stored as about
		// -26.6. A straight-down aim stays at 270.
		if(quaternion.eulerAngles.z >= 315f) {
			xScreenAlignedDirection = quaternion.eulerAngles.z - 360f;
		}
		_character.MecanimHelper.SetMoveBlendParam(xScreenAlignedDirection, false);
		lastDirection = directionVector;
	}
}
