/*
 * Drives the leaderboard tab. Each Show resets to the global board, borrows the toggle tip from
 * the parent goals view, refreshes the labels and loads the ranked board. The request type cycles
 * through three values, and the labels name both the current type and the one a toggle would move
 * to.
 */
using System;

// Token: 0x02001388 RID: 5000
public class LeaderboardsMenuView : TabView
{
	// Token: 0x06008179 RID: 33145 RVA: 0x00084C44 File Offset: 0x00082E44
	public override void Show()
	{
		this._requestType = LeaderboardRequestType.Global;
		// The tip must be taken from the parent before UpdateRequestType runs, because that method
		// writes into requestTypeUIInput.
		this.goalsMenuView = (GoalsMenuView)this.parentMenuView;
		if (this.goalsMenuView)
		{
			this.requestTypeUIInput = this.goalsMenuView.tipToggleLeaderboardType;
		}
		base.gameObject.SetActive(true);
		base.Show();
		this.UpdateRequestType();
		this.leaderboardRanked.gameObject.SetActive(true);
		this.leaderboardRanked.LoadLeaderboard(this._requestType, false);
		this.parentMenuView.uiInputTips.Reposition();
	}

	// Token: 0x0600817A RID: 33146 RVA: 0x00044A4B File Offset: 0x00042C4B
	public override void Hide(Action onHideDelaye)
	{
		base.Hide(onHideDelaye);
		this.loadMoreUIInput.gameObject.SetActive(false);
		this.viewProfileUIInput.gameObject.SetActive(false);
	}

	internal LeaderboardRequestType GetNextRequestType()
	{
		// The cycle goes Global, AroundUser, Friends, then back to Global; any other value maps to
		// AroundUser.
		switch (this._requestType)
		{
		case LeaderboardRequestType.Global:
			return LeaderboardRequestType.AroundUser;
		case LeaderboardRequestType.AroundUser:
			return LeaderboardRequestType.Friends;
		case LeaderboardRequestType.Friends:
			return LeaderboardRequestType.Global;
		default:
			return LeaderboardRequestType.AroundUser;
		}
	}

	internal void UpdateRequestType()
	{
		this.requestTypeUIInput.gameObject.SetActive(true);
		// The current type's description is upper-cased to form the localization key, while the
		// next type's description goes through ToUpperUnderscored below.
		this.labelRequestType.text = Localization.Get(EnumExtensions.GetDescription(this._requestType).ToUpper(), true);
		LeaderboardRequestType nextRequestType = this.GetNextRequestType();
		// The tip names the next type, not the current one, so while Global is shown it reads the
		// AroundUser text.
		this.requestTypeUIInput.labelInputName.text = Localization.Get(TextUtils.ToUpperUnderscored(EnumExtensions.GetDescription(nextRequestType)), true);
		this.requestTypeUIInput.RepositionTable();
	}

	// Token: 0x04006D17 RID: 27927
	public UILabel labelLeaderboardName;

	// Token: 0x04006D18 RID: 27928
	public UILabel labelRequestType;

	// Token: 0x04006D19 RID: 27929
	public LeaderboardRankedView leaderboardRanked;

	// Token: 0x04006D1A RID: 27930
	public UIInputMappingEntry requestTypeUIInput;

	// Token: 0x04006D1B RID: 27931
	public UIInputMappingEntry loadMoreUIInput;

	// Token: 0x04006D1C RID: 27932
	public UIInputMappingEntry viewProfileUIInput;

	// Token: 0x04006D1D RID: 27933
	internal LeaderboardRequestType _requestType;

	// Token: 0x04006D1E RID: 27934
	private GoalsMenuView goalsMenuView;
}
