/// <summary>
/// Allows entry only when the stick input exceeds a minimum magnitude. Squared input is compared
/// against the squared parameter 0, so no square root is taken. For example, threshold 0.5 gives
/// 0.25, and input (0.3, 0.4) sums to 0.25, which fails the strict test. The entry check reads the
/// move passed in, not the field set at start.
/// </summary>
public class MinInputMagnitudeMove : SimpleCustomMoveLogic
{
	private float tresholdMagnitudeSqr;

	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new CustomMoveParameterDefinition[1]
		{
			new CustomMoveParameterDefinition
			{
				name = "Min Input Magnitude: ",
				type = CustomMoveParameterType.Float
			}
		};
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		tresholdMagnitudeSqr = currentMove.Move.GetCustomParameterAsFloat(0) * currentMove.Move.GetCustomParameterAsFloat(0);
	}

	/// <summary>
	/// The threshold is read from the given move's own parameter each time this check runs.
	/// </summary>
	public override bool CustomEntryCondition(MoveInfo move)
	{
		float num = base._character.Controller.CurrentHorizontalInput * base._character.Controller.CurrentHorizontalInput + base._character.Controller.CurrentVerticalInput * base._character.Controller.CurrentVerticalInput;
		float minMagnitude = move.GetCustomParameterAsFloat(0);
		return num > minMagnitude * minMagnitude;
	}
}
