/*
 * Flips the character when the move starts and clears the controller's cached turned move. If
 * another move interrupts it before its last frame, it flips back and clears the cache again.
 */
using UnityEngine;

public class DashFwdMove : SimpleCustomMoveLogic
{
	public override void OnMoveStart (CurrentMoveInfo currentMove)
	{
		base.OnMoveStart (currentMove);

		_character.Flip ();
		_character.Controller.ResetCacheTurnedMove ();
	}

	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd (oldMove, nextMove);

		if (_character.CurrentMove.currentFrame < _character.CurrentMove.totalFrames && nextMove)
		{
			_character.Flip ();
			_character.Controller.ResetCacheTurnedMove ();
		}
	}
}
