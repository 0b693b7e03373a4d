/*
 * Overrides OnEnter, so it runs at once and asks the pinata helper to spawn pinatas. Success
 * finishes the action, and failure sends eventNoPinatasLeft. With no helper component it does
 * neither.
 */
using HutongGames.PlayMaker;

public class SpawnPinatasUntilSceneFull : InputFrameFSMAction
{
	[RequiredField]
	public FsmEvent eventNoPinatasLeft;

	public override void OnEnter()
	{
		PinataBreakerHelper pHelper = base.Fsm.GetFsmGameObject("PinataHelper").Value.GetComponent<PinataBreakerHelper>();
		if(pHelper)
		{
			if (pHelper.SpawnPinatas())
			{
				Finish();
			}
			else
			{
				Fsm.Event(eventNoPinatasLeft);
			}
		}
	}
}
