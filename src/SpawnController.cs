/*
 * Looks up the player at the FSM's index and has the gameplay controller spawn a controller for it
 * with a null second argument, then finishes.
 */
using HutongGames.PlayMaker;

public class SpawnController : InputFrameFSMAction
{
	[RequiredField]
	[UIHint(UIHint.Variable)]
	public FsmInt playerIndex;

	public override void InputOnEnter()
	{
		PlayerIndex index = (PlayerIndex)playerIndex.Value;

		//Cache local variables;
		Player player = GameModeHandler.Instance.GetPlayer(index);

		GameplayController.Instance.SpawnController(player, null);

		Finish();
	}
}
