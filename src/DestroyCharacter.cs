/*
 * On the input frame, passes the chosen PlayerIndex to GameModeHandler.DisablePlayer and finishes.
 */
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class DestroyCharacter : InputFrameFSMAction
{

	[RequiredField]
	[ObjectType(typeof(PlayerIndex))]
	public FsmEnum playerIndex;

	public override void InputOnEnter()
	{
		PlayerIndex pIndex = (PlayerIndex) playerIndex.Value;

		GameModeHandler.Instance.DisablePlayer(pIndex);
		Finish();
	}
}
