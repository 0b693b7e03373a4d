/*
 * Zeroes the move blend parameter when the move ends, clearing any angle left by earlier moves.
 */
using UnityEngine;

public class Frog_SpecialU_End : SimpleCustomMoveLogic
{
	public override void OnMoveEnd (MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd (oldMove, nextMove);
		_character.MecanimHelper.SetMoveBlendParam (0f, false);
	}
}
