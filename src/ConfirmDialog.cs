/*
 * Shows a question with confirm and deny buttons and routes both clicks, as well as ClickExternal,
 * through the onAccept and onDeny events.
 */
using System;
using UnityEngine;

/// <summary>
/// Plain yes/no popup; handlers passed to ShowDialog replace the ones passed on the previous call.
/// </summary>
public class ConfirmDialog : MonoBehaviour
{
	public event Action onAccept;

	public event Action onDeny;

	private void Awake()
	{
		// Button clicks are wired once in Awake. Later ShowDialog calls only change which handlers
		// the events carry.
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
		// shownAccept and shownDeny remember the delegates the last call added. Removing just
		// those leaves other subscribers to onAccept and onDeny in place.
		this.onAccept -= this.shownAccept;
		this.onDeny -= this.shownDeny;
		this.shownAccept = confirmAction;
		this.onAccept += confirmAction;
		if (denyAction != null)
		{
			this.shownDeny = denyAction;
		}
		else
		{
			// With no deny action, pressing deny only hides the dialog.
			this.shownDeny = delegate()
			{
				base.gameObject.SetActive(false);
			};
		}
		this.onDeny += this.shownDeny;
		// A null text keeps whatever label text the previous call left.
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
	/// Fires the accept handlers exactly as a confirm click would, without needing a button press.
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

	private Action shownAccept;

	private Action shownDeny;
}
