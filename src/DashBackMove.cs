/*
 * At move start, flips the character if horizontal input matches its facing, leaving it facing
 * away from the input.
 */
using UnityEngine;

public class DashBackMove : SimpleCustomMoveLogic
{
	public override void OnMoveStart (CurrentMoveInfo currentMove)
	{
		if (_character.DirectionSign * _character.Controller.CurrentHorizontalInput > 0f) {
			_character.Flip ();
		}
	}
}
