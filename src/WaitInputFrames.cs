/*
 * Waits a given number of input updates and finishes on the next one; with frames 3 the timer
 * reaches 3 on the third update and the fourth finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("InputFrame")]
public class WaitInputFrames : InputFrameFSMAction
{

    [RequiredField]
    public FsmInt frames;

    int timer = 0;

    public override void InputOnUpdate()
    {
        if (timer < frames.Value)
        {
            timer++;
        }
        else
        {
            timer = 0;
            Finish();
        }
    }
}
