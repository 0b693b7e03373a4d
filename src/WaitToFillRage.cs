/*
 * Subscribes to a controller's rage changes and finishes the first time the reported rage reaches
 * ragePercent, unsubscribing both on that finish and on exit.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class WaitToFillRage : InputFrameFSMAction
{

    [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject controller;

    [RequiredField]
    public FsmFloat ragePercent;

    BrawlerCharacterController bcc;

    public override void InputOnEnter()
    {
        bcc = (BrawlerCharacterController)controller.Value;
        bcc.OnRageChanged += Bcc_OnRageChanged;
    }

    void Bcc_OnRageChanged(RageDamageReceiver arg1, float rage)
    {
        // The threshold is compared directly with the reported value; ragePercent 50 finishes on a
        // report of 50 or more.
        if (rage >= ragePercent.Value)
        {
            bcc.OnRageChanged -= Bcc_OnRageChanged;
            Finish();
        }
    }

    public override void InputOnExit()
    {
        bcc.OnRageChanged -= Bcc_OnRageChanged;
    }

}
