using System;
using UnityEngine;

/// <summary>
/// Plain yes/no popup; handlers are added to events on every ShowDialog and never removed here, so
/// repeated calls stack callbacks.
/// </summary>
public class ConfirmDialog : MonoBehaviour
{
	public event Action onAccept;

	public event Action onDeny;

	private void Awake()
	{
		this.buttonConfirm.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.OnConfirmPressed)));
		this.buttonDeny.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.OnDenyPressed)));
	}

	private void OnDenyPressed()
	{
		EventHandlerExtensions.InvokeSafe(this.onDeny);
	}

	private void OnConfirmPressed()
	{
		EventHandlerExtensions.InvokeSafe(this.onAccept);
	}

	public void ShowDialog(string question, Action confirmAction, Action denyAction = null, string confirmText = null, string denyText = null)
	{
		this.questionLabel.text = question;
		this.onAccept += confirmAction;
		if (denyAction != null)
		{
			this.onDeny += denyAction;
		}
		else
		{
			// With no deny action given, Deny just deactivates the popup.
			this.onDeny += delegate()
			{
				base.gameObject.SetActive(false);
			};
		}
		if (confirmText != null)
		{
			this.ConfirmLabel.text = confirmText;
		}
		if (denyText != null)
		{
			this.DenyLabel.text = denyText;
		}
		base.gameObject.SetActive(true);
	}

	/// <summary>
	/// Triggers the accept callbacks from code, as if Confirm were pressed.
	/// </summary>
	public void ClickExternal()
	{
		EventHandlerExtensions.InvokeSafe(this.onAccept);
	}

	public UIButton buttonConfirm;

	public UIButton buttonDeny;

	public UILabel questionLabel;

	public UILabel ConfirmLabel;

	public UILabel DenyLabel;
}
