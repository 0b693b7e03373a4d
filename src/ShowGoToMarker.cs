/*
 * Shows the tutorial helper's go-to marker at a target object's position, or hides it, and
 * finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class ShowGoToMarker : FsmStateAction
{
    public FsmGameObject gotoPoint;

    [RequiredField]
    [HutongGames.PlayMaker.Tooltip("TutorialHelper")]
    public FsmGameObject tutorialHelper;
    [RequiredField]
    public FsmBool show;

    public override void OnEnter()
    {
        var tutorialHelperComp = tutorialHelper.Value.GetComponent<TutorialHelper>();
        GameObject marker = tutorialHelperComp.GetGotoMarker();
        if (show.Value)
        {
            marker.gameObject.SetActive(true);
            // gotoPoint is read only in this branch, so it may be left empty when show is false.
            marker.transform.position = gotoPoint.Value.transform.position;
        }
        else
        {
            marker.gameObject.SetActive(false);
        }

        Finish();
        base.OnEnter();
    }
}
