/*
 * Makes a character face the requested direction, flipping it only when needed, then finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class TurnCharacter : InputFrameFSMAction
{

    /// <summary>
    /// The BrawlerCharacterController.
    /// </summary>
    [RequiredField]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject controller;

    [RequiredField]
    public FsmBool turnToFaceRight;

    public override void InputOnEnter()
    {
        
        BrawlerCharacterController bcc = (BrawlerCharacterController)controller.Value;
        // XOR is true only when the current facing differs from the target; facing right with
        // turnToFaceRight false flips, facing right with true leaves it.
        if(bcc.Character.IsFacingRight ^ turnToFaceRight.Value)
        {
            bcc.Character.Flip();
        }
        Finish();
    }
}
