/// <summary>
/// Grants invincibility during a ledge move only when the previous ledge move handed the flag in
/// and the end frame parameter is positive. It turns the invincibility off at that frame and again
/// at move end. The flag is reset on end, so it has to be handed in again each time.
/// </summary>
public class LedgeGrabMove : SimpleCustomMoveLogic
{
	private int invincibilityEndFrame;

	public bool enableInvincibility;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[1]
		{
			new CustomMoveParameterDefinition
			{
				name = "Invincibility End At: ",
				type = CustomMoveParameterType.AnimationFrame
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		invincibilityEndFrame = currentMove.Move.GetCustomParameterAsInt(0);
		if (invincibilityEndFrame > 0 && enableInvincibility)
		{
			base._character.SetInvincibleState(turnOn: true);
		}
	}

	public override void BeforeMoveUpdate(CurrentMoveInfo currentMove)
	{
		if (currentMove.currentFrame == invincibilityEndFrame)
		{
			base._character.SetInvincibleState(turnOn: false);
		}
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		base._character.SetInvincibleState(turnOn: false);
		enableInvincibility = false;
	}
}
