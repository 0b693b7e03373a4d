using Rewired;

// Token: 0x0200138F RID: 5007
public class HostJoinMenuView : BaseMenuView
{
	// Token: 0x06008181 RID: 33153 RVA: 0x000271E5 File Offset: 0x000253E5
	public override void Show(bool fromHistory)
	{
		// The object is activated before the base Show runs, so IsVisible already reports true
		// during the base call.
		base.gameObject.SetActive(true);
		base.Show(fromHistory);
	}

	// Token: 0x06008182 RID: 33154 RVA: 0x000271F9 File Offset: 0x000253F9
	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	// Token: 0x06008183 RID: 33155 RVA: 0x00045376 File Offset: 0x00043576
	public void ButtonHostLocalMatch_OnButtonClick()
	{
		// Hosting a local match always sets four players before opening character select.
		Singleton<MenuSelections>.Instance.playerCount = 4;
		BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView);
	}

	// Token: 0x06008184 RID: 33156 RVA: 0x00006E84 File Offset: 0x00005084
	public void ButtonJoinLocalMatch_OnButtonClick()
	{
	}
}
