/*
 * Closes every dialog of the active menu controller and finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class HidePopup : FsmStateAction
{
	public override void OnEnter()
	{
		GameModeHandler.ActiveMenuController.CloseAllDialogs();
		Finish();
	}
}
