using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Waits for given character to reach the ground and then continues the execution.
/// Sends the failure event if the character falls out of stage instead.
/// </summary>
public class WaitForCharacterToRecover : InputFrameFSMAction
{

    /// <summary>
    /// The victim.
    /// </summary>
    [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject controller;

    // Sent if the character falls out from stage
    [RequiredField]
	public FsmEvent recoveryFailedEvent;

    BrawlerCharacterController bcc;

	public override void InputOnEnter()
	{
        bcc = (BrawlerCharacterController)controller.Value;

        // Register for character falls out event
        bcc.OnCharacterFallout += OnCharacterRespawned;
    }

	private void OnCharacterRespawned(DamageReceiver dr)
	{
        // Character has fallen -> we cannot reach player again :(
        Fsm.Event(recoveryFailedEvent);
	}

	public override void InputOnUpdate()
	{
        // Check, if the character has reached ground
        if (bcc.Character.Movement.State.IsGrounded)
        {
            Finish();
        }
    }

	public override void InputOnExit()
	{
        // Variable cleanup
        bcc.OnCharacterFallout -= OnCharacterRespawned;
    }
}
