/*
 * Finishes when the victim's character raises its frozen event, subscribing on input enter and
 * unsubscribing on exit; the handler takes no argument, so any freeze counts.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("InputFrame")]
public class WaitToGetFrozenByIceProjectile : InputFrameFSMAction
{
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject victim;

	BrawlerCharacterController bcc;

	public override void InputOnEnter()
	{
		bcc = (BrawlerCharacterController)victim.Value;
		bcc.Character.OnCharacterFrozen += Character_OnCharacterFrozen;
	}

	void Character_OnCharacterFrozen()
	{
		Finish();
	}

	public override void OnExit()
	{
		bcc.Character.OnCharacterFrozen -= Character_OnCharacterFrozen;
	}
}
