/*
 * Each update after the base logic, maps stick direction to an angle relative to the facing side
 * and writes it to the move blend parameter. The last usable direction is kept for frames where
 * the stick is near rest.
 */
using UnityEngine;

public class BlendControllerDirectionMove : SimpleCustomMoveLogic {

	private Vector2 lastDirection;

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate(currentMove);
		RotateCharacter( _character.Controller.CurrentHorizontalInput, _character.Controller.CurrentVerticalInput );
	}

	void RotateCharacter(float horizontalInput, float verticalInput) {
		Vector2 referenceDirection = _character.IsFacingRight ? Vector2.right : Vector2.left;
		Vector2 directionVector = new Vector2(horizontalInput, verticalInput);
		// A squared length under 0.2 is treated as released stick, so the last direction is
		// reused.
		if(directionVector.sqrMagnitude < 0.2f) {
			directionVector = lastDirection;
		}

		Quaternion quaternion = Quaternion.identity;
		if(_character.IsFacingRight) {
			quaternion = Quaternion.FromToRotation(referenceDirection, directionVector);
		}else {
			quaternion = Quaternion.FromToRotation(directionVector, referenceDirection);
		}
		float xScreenAlignedDirection = quaternion.eulerAngles.z;
		// Angles of 315 or more are wrapped to -45..0. For example, 340 becomes -20, which keeps a
		// slight downward aim close to zero.
		if(quaternion.eulerAngles.z >= 315f) {
			xScreenAlignedDirection = quaternion.eulerAngles.z - 360f;
		}
		_character.MecanimHelper.SetMoveBlendParam(xScreenAlignedDirection, false);
		lastDirection = directionVector;
	}
}
