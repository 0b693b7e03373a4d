/*
 * A tutorial step that finishes once the target's damage value reaches damageToReach, driven by
 * the target's OnDamageChanged event rather than by polling.
 */
using HutongGames.PlayMaker;


[ActionCategory("InputFrame")]
public class WaitToReachDamage : InputFrameFSMAction
{
	[RequiredField]
	[UIHint(UIHint.Variable)]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject target;

	[RequiredField]
	public FsmInt damageToReach;

	private BrawlerCharacterController _bcc;

	public override void InputOnEnter()
	{
		_bcc = (target.Value as BrawlerCharacterController);
		_bcc.OnDamageChanged += _bcc_OnDamageChanged;
	}

	private void _bcc_OnDamageChanged(DamageReceiver arg1, int arg2)
	{
		// The second event argument is the damage value compared. The handler unsubscribes before
		// Finish so that later damage changes do not call Finish again.
		if (arg2 >= damageToReach.Value)
		{
			_bcc.OnDamageChanged -= _bcc_OnDamageChanged;
			Finish();
		}
	}

	public override void InputOnExit()
	{
		_bcc.OnDamageChanged -= _bcc_OnDamageChanged;
	}
}
