/*
 * A tutorial step that finishes once the player's character is within range of the goto point.
 */
using HutongGames.PlayMaker;

using UnityEngine;





[ActionCategory("InputFrame")]

public class WaitToReachPoint : InputFrameFSMAction
{
	[RequiredField]
	public FsmGameObject gotoPoint;

	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;

	[RequiredField]
	[DefaultValue]
	public FsmFloat range;

	private BrawlerCharacterController bcc;

	public override void InputOnEnter()
	{
		this.bcc = this.player.Value as BrawlerCharacterController;
	}

	public override void InputOnUpdate()
	{
		// Squared distances are compared, so no square root is taken. For example, a range of 2
		// finishes at a squared distance of 4 or less.
		if (this.bcc.Character.Movement.CurrentPosition.SqrDistanceTo(this.gotoPoint.Value.transform.position) <= this.range.Value * this.range.Value)
		{
			base.Finish();
		}
	}
}
