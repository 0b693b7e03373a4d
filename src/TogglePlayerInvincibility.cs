/*
 * Sets or clears the invincible state on a controller's character according to turnOn, then
 * finishes in the same entry call.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class TogglePlayerInvincibility : InputFrameFSMAction
{

    [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject controller;

    [RequiredField]
    public FsmBool turnOn;

    public override void InputOnEnter()
    {
        
        BrawlerCharacterController bcc = (BrawlerCharacterController)controller.Value;
        bcc.Character.SetInvincibleState(turnOn.Value);
        Finish();
    }

}
