using System;
using UnityEngine;

// Token: 0x02001379 RID: 4985
public class InGamePopupMessage : MonoBehaviour
{
	// Token: 0x06008123 RID: 33059 RVA: 0x00044999 File Offset: 0x00042B99
	private void Awake()
	{
		// The buttons are hooked up once in Awake, so each click always goes to the handlers
		// below.
		this.okButton.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.buttonOkClick)));
		this.cancelButton.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.buttonCancelOnClick)));
	}

	// Token: 0x06008124 RID: 33060 RVA: 0x000449D3 File Offset: 0x00042BD3
	private void buttonCancelOnClick()
	{
		// The popup is hidden before the callback runs, so the callback can open a new popup.
		this.popupHolderGO.SetActive(false);
		Action cancelAction = this._cancelAction;
		// Both callbacks are cleared after either button so a stale action cannot run on a later
		// click.
		this._okAction = (this._cancelAction = null);
		if (cancelAction != null)
		{
			EventHandlerExtensions.InvokeSafe(cancelAction);
		}
	}

	// Token: 0x06008125 RID: 33061 RVA: 0x00044A00 File Offset: 0x00042C00
	private void buttonOkClick()
	{
		this.popupHolderGO.SetActive(false);
		Action okAction = this._okAction;
		this._okAction = (this._cancelAction = null);
		if (okAction != null)
		{
			EventHandlerExtensions.InvokeSafe(okAction);
		}
	}

	// Token: 0x06008126 RID: 33062 RVA: 0x00083684 File Offset: 0x00081884
	public void ShowPopupMessage(string message, Action okAction, Action cancelAction)
	{
		if (this.popupHolderGO == null)
		{
			Debug.LogError("No popupObject!!");
			return;
		}
		// Only one message can show at a time; another request while it is visible is logged and
		// dropped, not queued.
		if (this.popupHolderGO.activeInHierarchy)
		{
			Debug.LogError("Popup already showing other message!!");
			return;
		}
		this.messageLabel.text = message;
		this._okAction = okAction;
		this._cancelAction = cancelAction;
		this.popupHolderGO.SetActive(true);
	}

	// Token: 0x06008127 RID: 33063 RVA: 0x00044A2D File Offset: 0x00042C2D
	public void HidePopupMessage()
	{
		// Hiding from code clears both callbacks without running either.
		this.popupHolderGO.SetActive(false);
		this._okAction = (this._cancelAction = null);
	}

	// Token: 0x04006C76 RID: 27766
	public GameObject popupHolderGO;

	// Token: 0x04006C77 RID: 27767
	public UILabel titleLabel;

	// Token: 0x04006C78 RID: 27768
	public UILabel messageLabel;

	// Token: 0x04006C79 RID: 27769
	public UIButton okButton;

	// Token: 0x04006C7A RID: 27770
	public UIButton cancelButton;

	// Token: 0x04006C7B RID: 27771
	private Action _okAction;

	// Token: 0x04006C7C RID: 27772
	private Action _cancelAction;
}
