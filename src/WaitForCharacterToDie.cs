using HutongGames.PlayMaker;
using UnityEngine;
using HutongGames.PlayMaker.Actions;

/// <summary>
/// Simply progresses to next state, when the victim dies (character controller raises CharacterDead event)
/// </summary>
public class WaitForCharacterToDie : InputFrameFSMAction
{

    /// <summary>
    /// The victim.
    /// </summary>
    [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject controller;

    BrawlerCharacterController bcc;

	public override void InputOnEnter()
	{
        bcc = (BrawlerCharacterController)controller.Value;
        // Completes on fallout instead of on a death event, as the handler below shows.
        bcc.OnCharacterFallout += Bcc_OnCharacterFallout; ;
    }

	public override void InputOnExit()
	{
        bcc.OnCharacterFallout -= Bcc_OnCharacterFallout; ;
    }

    private void Bcc_OnCharacterFallout(DamageReceiver obj)
	{
        // Unsubscribes before finishing; InputOnExit removes it again, which C# treats as a no-op
        // when the handler is absent.
        bcc.OnCharacterFallout -= Bcc_OnCharacterFallout;
        Finish();
    }


}
