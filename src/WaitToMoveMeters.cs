/*
 * A tutorial step that finishes after the player has covered a set horizontal distance while
 * grounded, away from platform edges, and with sprinting matching the run flag.
 */
using HutongGames.PlayMaker;

using UnityEngine;





public class WaitToMoveMeters : InputFrameFSMAction
{
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject player;

	[RequiredField]
	public FsmFloat distance;

	[RequiredField]
	public FsmBool run;

	[RequiredField]
	public FsmBool updateTask;

	private BrawlerCharacter bc;

	private float distDone;

	public override void InputOnEnter()
	{
		this.bc = (this.player.Value as BrawlerCharacterController).Character;
		this.distDone = 0f;
	}

	public override void InputOnUpdate()
	{
		// A frame counts only when all these hold. Frames spent airborne, on an edge, or at the
		// wrong pace add nothing.
		if (this.bc.Movement.State.IsCollidingBelow && this.run.Value == this.bc.BehaviourState.IsSprinting && !this.bc.Movement.State.OnPlatformEdgeLeft && !this.bc.Movement.State.OnPlatformEdgeRight)
		{
			// Distance is the absolute x velocity times the input delta, so direction does not
			// matter. For example, 5 units/s over a 0.02 s step adds 0.1.
			this.distDone += Mathf.Abs(this.bc.Movement.VelocityLastFrame.x) * GameplayController.InputDeltaTime;
			if (this.updateTask.Value)
			{
				// The task tip shows whole units covered, rounded down.
				UIManager.Instance.uiGameplayManager.taskTip.SetProgress(Mathf.FloorToInt(this.distDone), (int)this.distance.Value);
			}
			if (this.distDone >= this.distance.Value)
			{
				base.Finish();
			}
		}
	}
}
