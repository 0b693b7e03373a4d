/*
	Sets the ai to go right over a custom point. Centers on the point. 
*/
using UnityEngine;
using HutongGames.PlayMaker;

[ActionCategory("InputFrame")]
public class SendAiToCustomPoint : InputFrameFSMAction
{
	[UIHint(UIHint.Variable)]
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject ai;
	[RequiredField]
	public FsmGameObject moveToPoint;
	[RequiredField]
	public FsmBool exitGoToStateOnArrival;
	private AIController aiC;
	AIBehavior _originalAiBehaviour;
	/// <summary>
	/// Squared arrival radius, compared against sqrMagnitude so no square root is needed each
	/// frame.
	/// </summary>
	float preferableCustomPointDistanceSqr;

	public override void InputOnEnter ()
	{
		aiC = ai.Value as AIController;
		aiC.CustomTargetPoint = moveToPoint.Value.transform.position;
		// The AI's behaviour before the switch, restored on arrival only when
		// exitGoToStateOnArrival is set.
		_originalAiBehaviour = aiC.Input.FuzzyAI.CurrentAiBehaviour;
		// Finish is not called here, so the base class calls InputOnUpdate every gameplay frame
		// until arrival.
		aiC.Input.ChangeBehaviour(AIBehavior.ReturnToSpot);

		preferableCustomPointDistanceSqr = aiC.Input.FuzzyAI.AIInfo.GetDistance(aiC.Input.FuzzyAI.AIInfo.rulesGenerator.preferableCustomMoveDistance);
		// Example: a distance of 2 gives 4. An offset of (1, 1, 1) has sqrMagnitude 3, which
		// counts as arrived.
		preferableCustomPointDistanceSqr *= preferableCustomPointDistanceSqr;
	}

	public override void InputOnUpdate()
	{
		if((aiC.Character.Movement.CurrentPosition - moveToPoint.Value.transform.position).sqrMagnitude <= preferableCustomPointDistanceSqr)
		{
			// When the flag is false, the AI stays in ReturnToSpot after the action finishes.
			if(exitGoToStateOnArrival.Value)
			{
				aiC.Input.ChangeBehaviour(_originalAiBehaviour);
			}
			Finish();
		}
	}
}
