/*
 * Fills and shows a task tip with a message, an optional buttons-only line and a progress counter.
 * Show reads the main player's controller type and picks one of two message labels by the current
 * language's font setting. It then calls SetProgress and SetCompleted in that order before
 * activating the object, because SetCompleted can override what SetProgress shows.
 */
using UnityEngine;

// Token: 0x02001378 RID: 4984
public class InGameTaskTip : MonoBehaviour
{
	// Token: 0x0600811C RID: 33052 RVA: 0x00083544 File Offset: 0x00081744
	public void Show(string msg, int currentProgress, int totalProgress, bool completed, string buttonsOnlyText = "")
	{
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
		// The controller type is cached so that both font-changer labels below render button
		// glyphs for the same controller.
		if (playerSetup.RewiredControllerType != this._mainPlayerFont)
		{
			this._mainPlayerFont = playerSetup.RewiredControllerType;
		}
		if (EntryPoint.CurrentLanguageUsesUIFontsForControllerButtons)
		{
			this.messageLabelWithFontsChanger.gameObject.SetActive(true);
			this.labelDynamicFont.gameObject.SetActive(false);
			this.messageLabelWithFontsChanger.SetInputButton(msg, this._mainPlayerFont);
		}
		else
		{
			this.messageLabelWithFontsChanger.gameObject.SetActive(false);
			this.labelDynamicFont.gameObject.SetActive(true);
			this.labelDynamicFont.text = msg;
		}
		// An empty buttonsOnlyText, which is the default, hides the extra line entirely.
		if (buttonsOnlyText == string.Empty)
		{
			this.labelButtonsOnly.gameObject.SetActive(false);
		}
		else
		{
			this.labelButtonsOnly.gameObject.SetActive(true);
			this.labelButtonsOnly.SetInputButton(buttonsOnlyText, this._mainPlayerFont);
		}
		this.SetProgress(currentProgress, totalProgress);
		this.SetCompleted(completed);
		base.gameObject.SetActive(true);
	}

	// Token: 0x0600811D RID: 33053 RVA: 0x0004490A File Offset: 0x00042B0A
	public void SetProgress(int currentProgress, int totalProgress)
	{
		// A total of zero hides the bar's parent and the background, and it also keeps the
		// division below from running with a zero divisor.
		if (totalProgress == 0)
		{
			this.progressBar.transform.parent.gameObject.SetActive(false);
			this.progressBackground.SetActive(false);
		}
		else
		{
			this.progressBar.transform.parent.gameObject.SetActive(true);
			this.progressBackground.SetActive(true);
			// For 3 of 5, the fill is 0.6 and the labels read 3 and /5.
			this.progressBar.FillPercent = (float)currentProgress / (float)totalProgress;
			this.progressBarTextCurrent.text = currentProgress.ToString();
			this.progressBarTextTotal.text = "/" + totalProgress.ToString();
		}
	}

	// Token: 0x0600811E RID: 33054 RVA: 0x00044948 File Offset: 0x00042B48
	public void SetCompleted(bool completed)
	{
		// A completed tip keeps the background but hides the bar's parent, overriding what
		// SetProgress just showed.
		if (completed)
		{
			this.progressBackground.SetActive(true);
			this.progressBar.transform.parent.gameObject.SetActive(false);
		}
		this.completedMarker.gameObject.SetActive(completed);
	}

	// Token: 0x04006C6D RID: 27757
	public FontChangerByControlsSingleLabel messageLabelWithFontsChanger;

	// Token: 0x04006C6E RID: 27758
	public ProgressBarHorseshoe progressBar;

	// Token: 0x04006C6F RID: 27759
	public GameObject progressBackground;

	// Token: 0x04006C70 RID: 27760
	public GameObject completedMarker;

	// Token: 0x04006C71 RID: 27761
	public UILabel progressBarTextCurrent;

	// Token: 0x04006C72 RID: 27762
	public UILabel progressBarTextTotal;

	// Token: 0x04006C73 RID: 27763
	public FontChangerByControlsSingleLabel labelButtonsOnly;

	// Token: 0x04006C74 RID: 27764
	public UILabel labelDynamicFont;

	// Token: 0x04006C75 RID: 27765
	private ControllerFonts _mainPlayerFont = ControllerFonts.SwitchHandheld;
}
