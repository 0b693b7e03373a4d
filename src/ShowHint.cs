/*
 * Shows a gameplay hint, then either finishes at once (negative auto-hide time) or adds frame time
 * in OnUpdate until the auto-hide delay passes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[HutongGames.PlayMaker.Tooltip("Display a message in a form of a Gameplay Hint")]
public class ShowHint:FsmStateAction
{

    [RequiredField]
    public FsmString msg;
    public FsmFloat autoHideAfter = -1;

    float hideTimer;

    public override void OnEnter()
    {
        base.OnEnter();

        UIManager.Instance.uiGameplayManager.ShowGameplayHint(msg.Value, autoHideAfter.Value);

        // With the default of -1 this finishes at once; with exactly 0 neither this check nor
        // OnUpdate's positive check applies, so the action does not finish itself.
        if(autoHideAfter.Value < 0)
        {
            Finish();
        }
    }


    public override void OnUpdate()
    {

        if(autoHideAfter.Value > 0)
        {
            hideTimer += Time.deltaTime;

            if(hideTimer >= autoHideAfter.Value)
            {
                hideTimer = 0;
                Finish();
            }
        }

        base.OnUpdate();
    }

}
