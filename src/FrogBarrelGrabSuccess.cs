/*
 * Move logic for the frog's successful grab, which switches the frog into carry mode holding the
 * controller's current grab victim. Entry is allowed only when Grab.CanGrabVictim passes for this
 * character. Move start hands the victim and this instance to EnterCarryMode, and move end returns
 * the character to idle. The public move and tuning fields are set on the instance, and none of
 * the methods below read them.
 */
using System.Collections.Generic;

/// <summary>
/// Custom move logic for the frog super move.
/// When the grab succeeds, the frog starts carrying the grabbed enemy.
/// </summary>
public class FrogBarrelGrabSuccess : CustomMoveLogic
{
	public BasicMoveInfo idle;
	public BasicMoveInfo locomotion;
	public BasicMoveInfo turn;
	public BasicMoveInfo jumpup;
	public BasicMoveInfo takeOff;
	public BasicMoveInfo jumpFall;
	public BasicMoveInfo jumpLand;

	public float barrelWalkSpeed;
	public float barrelRunSpeed;
	public float autoReleaseTimeout;
	public float rageCostPerSecond;

	public List<MoveInfo> throwCharacterMoves;

	/// <summary>
	/// Declares a single animation-frame parameter for the move editor.
	/// </summary>
	public static CustomMoveParameterDefinition[] GetEditorParameters()
	{
		return new[]
		{
			new CustomMoveParameterDefinition
			{
				name = "Start Follow Victim Point All: ",
				type = CustomMoveParameterType.AnimationFrame
			}
		};
	}

	public override bool CustomEntryCondition(MoveInfo move)
	{
		return Grab.CanGrabVictim(_character);
	}

	public override void OnMoveStart(CurrentMoveInfo currentMove)
	{
		// The base start runs first, and only then is carry mode entered with whatever GrabVictim
		// the controller holds at this moment.
		base.OnMoveStart(currentMove);
		((FrogCharacter)_character).EnterCarryMode(_character.Controller.GrabVictim, this);
	}

	public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
	{
		base.OnMoveEnd(oldMove, nextMove);
		_character.MovesHelper.Idle_Start();
	}
}
