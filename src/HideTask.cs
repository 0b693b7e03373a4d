/*
 * Hides the gameplay UI's task tip object and finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class HideTask : FsmStateAction
{
	public override void OnEnter()
	{
        UIManager.Instance.uiGameplayManager.taskTip.gameObject.SetActive(false);		
		Finish();
	}
}
