/*
 * Fades the in-game camera toward an opacity and can toggle the loading indicator. A zero fadeTime
 * applies the opacity at once. Otherwise the fade is animated, and with waitToFinish the action
 * waits on the menu controller's OnFadeCompleted event before finishing. toggleLoadingAfterFade
 * chooses whether the indicator changes before that wait or at its end.
 */
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Fade camera into black with some easing
/// </summary>
[ActionCategory("NOT Input Frame Action")]
public class FadeCamera : FsmStateAction
{
	public enum ShowLoading
	{
		Unchanged,
		Show,
		Hide
	}

	[RequiredField]
	public FsmFloat opacity;
	[RequiredField]
	[DefaultValue(Value = 1)]
	public FsmFloat fadeTime;
	[RequiredField]
	[DefaultValue(Value = true)]
	public FsmBool waitToFinish;
	[ObjectType(typeof(ShowLoading))]
	public FsmEnum showLoadingIndicator;
	[DefaultValue(Value = true)]
	public FsmBool toggleLoadingAfterFade;

	public override void OnEnter()
	{
		// Only a fadeTime of exactly 0 takes the instant path, and there waitToFinish and
		// toggleLoadingAfterFade are ignored.
		if (fadeTime.Value == 0)
		{
			BaseMenuController<InGameMenuController>.Instance.SetCameraFadeValue(opacity.Value);
			UpdateLoadingIndicator();
			Finish();
		}
		else
		{
			BaseMenuController<InGameMenuController>.Instance.FadeCamera(opacity.Value, fadeTime.Value);
			if (waitToFinish.Value)
			{
				BaseMenuController<InGameMenuController>.Instance.OnFadeCompleted += Instance_OnFadeCompleted;
				if(!toggleLoadingAfterFade.Value)
				{
					UpdateLoadingIndicator();	
				}
			}
			else
			{
				// Without waiting, the indicator changes right away whatever
				// toggleLoadingAfterFade says.
				UpdateLoadingIndicator();
				Finish();
			}
		}
	}

	void UpdateLoadingIndicator()
	{
		switch ((ShowLoading)showLoadingIndicator.Value)
		{
			case ShowLoading.Unchanged:
				break;
			case ShowLoading.Show:
				BaseMenuController<InGameMenuController>.Instance.ToggleLoadingIndicator(true);
				break;
			case ShowLoading.Hide:
				BaseMenuController<InGameMenuController>.Instance.ToggleLoadingIndicator(false);
				break;
		}
	}

	/// <summary>
	/// Example: with fadeTime 0.5, waitToFinish true, toggleLoadingAfterFade true and Show, the
	/// indicator appears only after the half-second fade ends, and then the action finishes.
	/// </summary>
	void Instance_OnFadeCompleted()
	{
		BaseMenuController<InGameMenuController>.Instance.OnFadeCompleted -= Instance_OnFadeCompleted;
		if(toggleLoadingAfterFade.Value)
		{
			UpdateLoadingIndicator();
		}
		Finish();
	}

	/// <summary>
	/// Unsubscribes in case the state is left before the fade completes. The null check covers a
	/// menu controller that no longer exists.
	/// </summary>
	public override void OnExit()
	{
		if(BaseMenuController<InGameMenuController>.Instance != null)
		{
			BaseMenuController<InGameMenuController>.Instance.OnFadeCompleted -= Instance_OnFadeCompleted;
		}
	}
}
