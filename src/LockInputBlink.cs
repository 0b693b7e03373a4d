/// <summary>
/// Turns on the input-locked blink at move start unless it is already blinking. It turns the blink
/// off at move end only when the next move is missing or has a different name, so a move chaining
/// into itself keeps blinking.
/// </summary>
public class LockInputBlink : SimpleCustomMoveLogic
{
	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		base.OnMoveStart(currentMove);
		if (!base._character.CharacterMaterialFX.InputLockBlinking)
		{
			base._character.CharacterMaterialFX.ToggleInputLocked(value: true);
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		if (!nextMove || nextMove.moveName != oldMove.moveName)
		{
			base._character.CharacterMaterialFX.ToggleInputLocked(value: false);
		}
		base.OnMoveEnd(oldMove, nextMove);
	}
}
