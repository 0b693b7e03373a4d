/*
 * Enables or disables a character controller's input according to turnOn and finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class ToggleInputEnabled : InputFrameFSMAction
{

    /// <summary>
    /// The victim.
    /// </summary>
    [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject player;

    [RequiredField]
    public FsmBool turnOn;

    /// <summary>
    /// Unlike the other InputFrame actions here, this overrides OnEnter instead of InputOnEnter.
    /// </summary>
    public override void OnEnter()
    {
        BrawlerCharacterController bcc = (BrawlerCharacterController)player.Value;
        bcc.Input.Enabled = turnOn.Value;
        Finish();
    }
}
