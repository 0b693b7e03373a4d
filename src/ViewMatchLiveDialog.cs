/*
 * Two-choice dialog whose buttons run the OnBeginningClick or OnLiveClick action set from outside.
 * Handlers are subscribed in Show and removed in Hide, so each show and hide cycle adds and then
 * removes one handler per button.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ViewMatchLiveDialog : BaseMenuView
{
	public UISelectableWidget buttonBeginning;
	public UISelectableWidget buttonLive;

	public System.Action OnBeginningClick { get; set; }
	public System.Action OnLiveClick { get; set; }

	public override void Show(bool fromHistory)
	{
		gameObject.SetActive(true);
		base.Show(fromHistory);
		buttonBeginning.OnButtonClick += ButtonBeginning_OnButtonClick;
		buttonLive.OnButtonClick += ButtonLive_OnButtonClick;
	}

	public override void Hide(bool isInHistory)
	{
		buttonBeginning.OnButtonClick -= ButtonBeginning_OnButtonClick;
		buttonLive.OnButtonClick -= ButtonLive_OnButtonClick;
		base.Hide(isInHistory);
		gameObject.SetActive(false);
	}

	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	void ButtonBeginning_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		OnBeginningClick.InvokeSafe();
	}

	void ButtonLive_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		OnLiveClick.InvokeSafe();
	}
}
