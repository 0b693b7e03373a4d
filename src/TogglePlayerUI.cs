/*
 * Shows or hides the gameplay player info for the player that owns the given controller, then
 * finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("InputFrame")]
public class TogglePlayerUI : FsmStateAction
{

    [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject bcc;

    [RequiredField]
    public FsmBool turnOn;

    public override void OnEnter()
    {
        BrawlerCharacterController charController = (BrawlerCharacterController)bcc.Value;
        // The info is chosen by the controller's player index rather than by the controller object
        // itself.
        UIManager.Instance.uiGameplayManager.ToggleGameplayPlayerInfo(charController.Player.index, turnOn.Value);
        Finish();
    }
}
