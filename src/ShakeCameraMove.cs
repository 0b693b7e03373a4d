/*
 * Shakes the ProCamera2D camera once, when the move reaches a set frame. The frame, the X and Y
 * strength and the duration come from parameters 0 to 3, read at move start.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class ShakeCameraMove : SimpleCustomMoveLogic
{
	private int _shakeFrame;

	private float _shakeX;

	private float _shakeY;

	private float _shakeTime;

	private MoveInfo _move;

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
		_move = currentMove.Move;
		_shakeFrame = _move.GetCustomParameterAsInt(0);
		_shakeX = _move.GetCustomParameterAsFloat(1);
		_shakeY = _move.GetCustomParameterAsFloat(2);
		_shakeTime = _move.GetCustomParameterAsFloat(3);
	}

	public override void AfterMoveUpdate(CurrentMoveInfo currentMove)
	{
		base.AfterMoveUpdate(currentMove);
		// The exact-equality test fires the shake on that one frame only.
		if (currentMove.currentFrame == _shakeFrame)
		{
			ProCamera2DShake.Instance.Shake(_shakeTime, new Vector2(_shakeX, _shakeY), 6, 0.1f);
		}
	}
}
