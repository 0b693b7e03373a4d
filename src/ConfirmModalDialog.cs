/*
 * Runs a reusable yes/no modal whose texts and callbacks come from Setup, which must be called
 * before each Show. Show plays the opening animation, hooks both buttons, and can equalize the
 * button widths. Each button takes its callback and clears both before invoking it, so one choice
 * is honored per Setup. Hide unhooks the buttons and drops the callbacks.
 */
using System;
using System.Collections;
using UnityEngine;

public class ConfirmModalDialog : BaseMenuView
{
	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public void Setup(string message, Action<ConfirmModalDialog> positiveAction, Action<ConfirmModalDialog> negativeAction, string okButtonTxt, string cancelButtonTxt, bool backButtonCallsNegativeAction = true)
	{
		this.messageLabel.text = message;
		this.okButtonLabel.text = okButtonTxt;
		this.cancelButtonLabel.text = cancelButtonTxt;
		// The transparent copies of the button texts are optional and are filled only when both
		// are assigned.
		if (this.labelTransparentLeft && this.labelTransparentRight)
		{
			this.labelTransparentLeft.text = okButtonTxt;
			this.labelTransparentRight.text = cancelButtonTxt;
		}
		if (negativeAction == null)
		{
			// A missing negative action defaults to going back a view, so No and Back always do
			// something.
			negativeAction = delegate(ConfirmModalDialog dlg)
			{
				GameModeHandler.ActiveMenuController.PreviousView();
			};
		}
		this._positiveAction = positiveAction;
		this._negativeAction = negativeAction;
		this._backButtonCallsNegativeAction = backButtonCallsNegativeAction;
	}

	public override void Show(bool fromHistory)
	{
		base.gameObject.SetActive(true);
		Animation component = base.GetComponent<Animation>();
		// The animation is played only while Time.timeScale is above zero.
		if (component != null && Time.timeScale > 0f)
		{
			component.Play();
		}
		base.Show(fromHistory);
		this.buttonYes.OnButtonClick += this.ButtonYes_OnButtonClick;
		this.buttonNo.OnButtonClick += this.ButtonNo_OnButtonClick;
		// Resizing needs all four optional widgets; if any one is missing, the buttons keep their
		// own sizes.
		if (this.widgetForResizingLeft && this.widgetForResizingRight && this.widgetButtonBackgroundLeft && this.widgetButtonBackgroundRight)
		{
			base.StartCoroutine(this.ResizeButtonsSize());
		}
	}

	private IEnumerator ResizeButtonsSize()
	{
		// Waits about one frame of real time, so the widths read below are measured after Show.
		yield return new WaitForSecondsRealtime(Time.unscaledDeltaTime);
		// Both backgrounds take the wider of the two measured widths. For example, widths of 180
		// and 240 make both backgrounds 240. Each collider is then fitted to its new background
		// bounds so the clickable area matches.
		int maxButtonWidth = 0;
		if (this.widgetForResizingLeft.width > maxButtonWidth)
		{
			maxButtonWidth = this.widgetForResizingLeft.width;
		}
		if (this.widgetForResizingRight.width > maxButtonWidth)
		{
			maxButtonWidth = this.widgetForResizingRight.width;
		}
		this.widgetButtonBackgroundLeft.width = maxButtonWidth;
		this.widgetButtonBackgroundRight.width = maxButtonWidth;
		Bounds newBounds = this.widgetButtonBackgroundLeft.CalculateBounds(this.buttonYes.transform);
		BoxCollider collider = this.buttonYes.GetComponent<BoxCollider>();
		collider.center = newBounds.center;
		collider.size = newBounds.size;
		newBounds = this.widgetButtonBackgroundRight.CalculateBounds(this.buttonNo.transform);
		collider = this.buttonNo.GetComponent<BoxCollider>();
		collider.center = newBounds.center;
		collider.size = newBounds.size;
		yield break;
	}

	private void ButtonYes_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		// The callback is copied and both fields are cleared before invoking it. A second click
		// then finds nothing, and the callback may call Setup again without its new values being
		// wiped.
		Action<ConfirmModalDialog> action = this._positiveAction;
		this._positiveAction = null;
		this._negativeAction = null;
		EventHandlerExtensions.InvokeSafe<ConfirmModalDialog>(action, this);
	}

	private void ButtonNo_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		Action<ConfirmModalDialog> action = this._negativeAction;
		this._positiveAction = null;
		this._negativeAction = null;
		EventHandlerExtensions.InvokeSafe<ConfirmModalDialog>(action, this);
	}

	public override void Hide(bool isInHistory)
	{
		this.buttonYes.OnButtonClick -= this.ButtonYes_OnButtonClick;
		this.buttonNo.OnButtonClick -= this.ButtonNo_OnButtonClick;
		base.gameObject.SetActive(false);
		this._positiveAction = null;
		this._negativeAction = null;
		base.Hide(isInHistory);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		if (playerIndex == BaseMenuView.mainPlayerIndex)
		{
			if (btn == MenuInputButton.Back)
			{
				// Unlike the No button, Back invokes the negative action without clearing it.
				if (this._backButtonCallsNegativeAction)
				{
					EventHandlerExtensions.InvokeSafe<ConfirmModalDialog>(this._negativeAction, this);
					return;
				}
				GameModeHandler.ActiveMenuController.PreviousView();
				return;
			}
			else
			{
				base.HandleButtonPress(playerIndex, btn);
			}
			return;
		}
		base.HandleButtonPress(playerIndex, btn);
	}

	public UISelectableWidget buttonYes;

	public UISelectableWidget buttonNo;

	public UILabel messageLabel;

	public UILabel okButtonLabel;

	public UILabel cancelButtonLabel;

	[Header("Optional")]
	public UIWidget widgetForResizingLeft;

	public UIWidget widgetForResizingRight;

	public UIWidget widgetButtonBackgroundLeft;

	public UIWidget widgetButtonBackgroundRight;

	public UILabel labelTransparentLeft;

	public UILabel labelTransparentRight;

	private Action<ConfirmModalDialog> _positiveAction;

	private Action<ConfirmModalDialog> _negativeAction;

	private bool _backButtonCallsNegativeAction;
}
