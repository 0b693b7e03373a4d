/*
	Sets ai behaviour with a previously defined enum for ai behaviors
*/
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class ChangeAiBehaviour : InputFrameFSMAction
{
	[UIHint(UIHint.Variable)]
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject ai;
	[RequiredField]
	[ObjectType(typeof(AIBehavior))]
	public FsmEnum aiBehaviour;

	public override void InputOnEnter()
	{
		// Get the AI Controller and set its behaviour so we can set custom points
		BrawlerCharacterController bcc = ai.Value as BrawlerCharacterController;
		AIController aic = bcc as AIController;

		aic.SetupAiBehaviour((AIBehavior)aiBehaviour.Value);

		Finish();
	}
}
