using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Player setup is way more complicated than expected, so I'm gonna use this instead
/// </summary>
[ActionCategory("InputFrame")]
public class SetDamagePercent : InputFrameFSMAction
{
	[UIHint(UIHint.Variable)]
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject target;
	[RequiredField]
	public FsmInt damage;
	[RequiredField] 
	public FsmBool debugDamage;
	BrawlerCharacterController _bcc;


	public override void InputOnEnter()
	{
		_bcc = target.Value as BrawlerCharacterController;
		// Sets only one of the two values and flips UseDebugDamage to choose which one counts.
		if (!debugDamage.Value)
		{
			_bcc.Damage = damage.Value;
			_bcc.UseDebugDamage = false;
		}
		else
		{
			_bcc.DebugDamage = damage.Value;
			_bcc.UseDebugDamage = true;
		}
		Finish();
	}
}
