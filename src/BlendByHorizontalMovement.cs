/*
 * Smooths horizontal stick input, taken relative to the facing side, into the move blend
 * parameter.
 */
using UnityEngine;

public class BlendByHorizontalMovement : SimpleCustomMoveLogic {

	float lastHorizontalInput = 0f;
	float lerpSpeedBetweenDirections = 2f;

	public override void OnMoveStart (CurrentMoveInfo currentMove) {
		lastHorizontalInput = 0f;
		BlendBasedOnHorizontalForce();
	}

	public override void AfterMoveUpdate (CurrentMoveInfo currentMove) {
		base.AfterMoveUpdate(currentMove);
		BlendBasedOnHorizontalForce();
	}

	void BlendBasedOnHorizontalForce() {
		float currentInput = 0f;
		float controllerInputX = _character.Controller.CurrentHorizontalInput;
		// Multiplying by DirectionSign makes positive mean "toward facing" on both sides.
		controllerInputX *= _character.DirectionSign;

		if(Mathf.Abs(controllerInputX) < 0.2f) {
			currentInput = lastHorizontalInput;
		}else {
			currentInput = controllerInputX;
		}

		// Eases toward the target by InputDeltaTime × 2 each update. At an InputDeltaTime of 1/60
		// that is about 3% of the gap per update. Input under 0.2 keeps the old value.
		lastHorizontalInput = Mathf.Lerp(lastHorizontalInput, currentInput, GameplayController.InputDeltaTime * lerpSpeedBetweenDirections);
		_character.MecanimHelper.SetMoveBlendParam(lastHorizontalInput, false);
	}
}
