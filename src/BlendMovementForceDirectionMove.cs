/*
 * Sets the move blend parameter from the direction of the current move's first applied force
 * rather than from stick input. The input arguments are passed in but not read. Nothing changes on
 * frames where that force has no recorded direction.
 */
using UnityEngine;

public class BlendMovementForceDirectionMove : SimpleCustomMoveLogic {

	private Vector2 lastDirection;

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate(currentMove);
		RotateCharacter( _character.Controller.CurrentHorizontalInput, _character.Controller.CurrentVerticalInput );
	}

	void RotateCharacter(float horizontalInput, float verticalInput) {
		// Only the first entry of appliedForcesChanges is read.
		if(_character.CurrentMove.appliedForcesChanges[0].lastForceDirection.HasValue) {
			Vector2 referenceDirection = _character.IsFacingRight ? Vector2.right : Vector2.left;
			Vector2 directionVector = _character.CurrentMove.appliedForcesChanges[0].lastForceDirection.Value.normalized;
			// The vector is already normalized, so it is either about unit length or zero. Only a
			// zero force direction falls back to lastDirection.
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
			// Wraps 315..360 to -45..0, so slightly downward forces give small negative blend
			// values.
			if(quaternion.eulerAngles.z >= 315f) {
				xScreenAlignedDirection = quaternion.eulerAngles.z - 360f;
			}
			_character.MecanimHelper.SetMoveBlendParam(xScreenAlignedDirection, false);
			lastDirection = directionVector;
		}
	}
}
