/*
 * Counts evades. Each time the controller reports a hit while invincible, the character's current
 * move name is compared with the listed evade moves. A match raises the counter and can update the
 * task tip, and the action finishes once evadeCount is reached. The subscription made on enter is
 * removed on finishing and again on exit.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class WaitForSuccessfulEvade : InputFrameFSMAction
{

    /// <summary>
        /// The evader.
        /// </summary>
        [RequiredField]
    [UIHint(UIHint.Variable)]
    [ObjectType(typeof(BrawlerCharacterController))]
    public FsmObject controller;

    /// <summary>
    /// Which moves are acceptable evades ?
    /// </summary>
    [RequiredField]
    [ArrayEditor(VariableType.Object, "", 0, 0, 65536)]
    [ObjectType(typeof(MoveInfo))]
    public FsmArray evadeMoves;

    /// <summary>
    /// How many dodges will be needed.
    /// </summary>
    [RequiredField]
    public FsmInt evadeCount;

    [RequiredField]
    public FsmBool updateTask;

    BrawlerCharacterController bcc;
    /// <summary>
    /// Reset on every enter, so a re-entered state starts counting from zero.
    /// </summary>
    int evadeCounter = 0;

    public override void InputOnEnter()
    {
        bcc = (BrawlerCharacterController)controller.Value;
        bcc.OnHitWhileInvincible += Bcc_OnHitWhileInvincible;
        evadeCounter = 0;
    }

    public override void OnExit()
    {
        base.OnExit();
        // Guards an exit that happens before any enter has set bcc.
        if (bcc != null)
        {
            bcc.OnHitWhileInvincible -= Bcc_OnHitWhileInvincible;
        }
    }

    void Bcc_OnHitWhileInvincible()
    {
        // With no current move, the hit does not count.
        if (bcc.Character.CurrentMove.Move)
        {
            for (int i = 0; i < evadeMoves.Length; i++)
            {
                // Matching is by moveName and the loop keeps going after a match, so a name listed
                // twice in evadeMoves counts one hit twice.
                if (bcc.Character.CurrentMove.Move.moveName == ((MoveInfo)evadeMoves.Values[i]).moveName)
                {
                    evadeCounter++;
                    if (updateTask.Value)
                    {
                        UIManager.Instance.uiGameplayManager.taskTip.SetProgress(evadeCounter, evadeCount.Value);
                    }
                    if (evadeCounter >= evadeCount.Value)
                    {
                        bcc.OnHitWhileInvincible -= Bcc_OnHitWhileInvincible;
                        Finish();
                    }
                }
            }
        }
    }

}
