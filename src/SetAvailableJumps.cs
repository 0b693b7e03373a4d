/*
 * On the input frame, overwrites the character's available jump count with jumpCount and finishes.
 */
using HutongGames.PlayMaker;

public class SetAvailableJumps : InputFrameFSMAction
{
	[UIHint(UIHint.Variable)]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject controller;
	[RequiredField]
	public FsmInt jumpCount;

	public override void InputOnEnter()
	{
		// controller is not a required field. If it holds no BrawlerCharacterController, `as`
		// gives null and the next line throws.
		BrawlerCharacterController bcc = controller.Value as BrawlerCharacterController;
		bcc.Character.BehaviourState.AvailableJumps = jumpCount.Value;
		Finish();
	}
}
