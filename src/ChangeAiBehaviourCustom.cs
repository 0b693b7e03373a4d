/*
	Sets ai behaviour and score variables with a previously defined object for an AIInfo
*/
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class ChangeAiBehaviourCustom : InputFrameFSMAction
{
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject ai;
	[RequiredField]
	[ObjectType(typeof(AIInfo))]
	public FsmObject aiInfo;

	public override void InputOnEnter()
	{
		// Get the AI Controller and set its behaviour so we can set custom points
		BrawlerCharacterController bcc = ai.Value as BrawlerCharacterController;
		AIController aic = bcc as AIController;

		aic.SetupAiInfo((AIInfo)aiInfo.Value);

		Finish();
	}
}
