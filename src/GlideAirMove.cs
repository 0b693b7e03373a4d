/*
 * Air move that starts while the character is falling and plays a glide, optionally blending its
 * animation toward the stick direction. Entry requires no current move, downward velocity, no
 * ground below, no earlier air secondary special, and, if parameter 0 is set, no jumps left. Entry
 * stores the move so OnMoveStart can read parameters 1 and 2 from it. While blending, a smoothed
 * horizontal value relative to facing is sent to the animator every frame.
 */
using UnityEngine;

public class GlideAirMove : SimpleCustomMoveLogic
{
	private bool _startWhenAvailableJumpsIsZero;
	private bool _blendByInputDirection;

	private MoveInfo _move;

	private float lastHorizontalInput;
	private float lerpSpeedBetweenDirections = 2.0f;

	public override bool CustomEntryCondition(MoveInfo move)
	{
		// Cached here because OnMoveStart reads parameters from the move passed to the last entry
		// check.
		_move = move;

		_startWhenAvailableJumpsIsZero = _move.GetCustomParameterAsBool(0);

		bool jumps = true;
		if(_startWhenAvailableJumpsIsZero)
		{
			jumps = _character.BehaviourState.AvailableJumps == 0;
		}

		return jumps 
			&& _character.CurrentMove.Move == null
			&& _character.Movement.Velocity.y < 0f
			&& !_character.Movement.State.IsCollidingBelow
			&& _character.Movement.AirSecondarySpecialMoveCount == 0;
	}
	
	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		lastHorizontalInput = 0.0f;

		_blendByInputDirection = _move.GetCustomParameterAsBool(1);
		lerpSpeedBetweenDirections = _move.GetCustomParameterAsFloat(2);

		if(_blendByInputDirection)
		{
			BlendBasedOnHorizontalForce();
		}

		// While this count is nonzero, the entry check refuses to start the glide again.
		_character.Movement.AirSecondarySpecialMoveCount++;
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate(currentMove);

		if(_blendByInputDirection)
		{
			BlendBasedOnHorizontalForce();
		}
	}

	private void BlendBasedOnHorizontalForce()
	{
		float horizontalBlendTargetValue = 0.0f;

		float horizontalInput = _character.Controller.CurrentHorizontalInput;
		// Multiplying by the facing sign makes positive values mean forward and negative values
		// mean backward.
		horizontalInput *= _character.DirectionSign;

		// Input weaker than 0.2 keeps the last target, so releasing the stick holds the current
		// blend.
		if(Mathf.Abs(horizontalInput) < 0.2f)
		{
			// don't update
			horizontalBlendTargetValue = lastHorizontalInput;
		}
		else
		{
			horizontalBlendTargetValue = horizontalInput;
		}

		// Moves part of the way each frame, e.g. from 0 toward 1 with InputDeltaTime 0.02 and
		// speed 2 gives 0.04.
		lastHorizontalInput = Mathf.Lerp(lastHorizontalInput, horizontalBlendTargetValue, GameplayController.InputDeltaTime * lerpSpeedBetweenDirections);

		_character.MecanimHelper.SetMoveBlendParam(lastHorizontalInput, false);
	}
}
