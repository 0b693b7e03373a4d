using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x02001355 RID: 4949
public class UINotificationSlidingAchievement : MonoBehaviour
{
	// Token: 0x0600817B RID: 33147 RVA: 0x0008422C File Offset: 0x0008242C
	private void Awake()
	{
		// The clip length is the on-screen time for each notification and must be read before any
		// message is shown.
		this.showAnimationLength = this.animationSlide.clip.length;
		this.messages = new Queue<AchievementBase>();
	}

	// Token: 0x0600817C RID: 33148 RVA: 0x0004259C File Offset: 0x0004079C
	public void ShowNotification(AchievementBase achievement)
	{
		// Notifications are queued and shown one at a time from Update.
		this.messages.Enqueue(achievement);
	}

	// Token: 0x0600817D RID: 33149 RVA: 0x00084250 File Offset: 0x00082450
	private void ShowMSG(AchievementBase ach)
	{
		this.labelUnlockTitle.text = ach.DisplayUnlockPopupTitle();
		this.labelAchievementTitle.text = ach.DisplayUnlockDescriptionTitle();
		this.uiParent.SetActive(true);
		this.animationSlide.Play("Notification_Slide_Right_Achievement");
		int num = 0;
		// Old reward entries are cleared first so rewards from the previous achievement do not
		// stack up.
		UIGridListsWithPrefabsHelper.ClearGridList<UIReward>(this.gridRewards, ref this.allItems, null, null);
		foreach (RewardItem rewardItem in ach.rewards)
		{
			UIGridListsWithPrefabsHelper.CreateListItem<UIReward>(this.gridRewards, this.prefabReward, ref this.allItems).Refresh(rewardItem);
			num++;
			// More than two rewards are still created and only logged, so the background keeps
			// widening.
			if (num > 2)
			{
				Debug.LogError("Too many rewards for this achievement");
			}
		}
		// Example: with a base of 20 and 80 per reward, two rewards give a width of 180.
		this.backgroundRewards.width = this.backgroundWidthBase + this.backgroundWidthPerReward * num;
		this.gridRewards.Reposition();
		// The grid is laid out again on the next frame, after the new items have been set up.
		base.StartCoroutine(this.RepositionGrid());
		this.showTimer = this.showAnimationLength;
	}

	// Token: 0x0600817E RID: 33150 RVA: 0x00084364 File Offset: 0x00082564
	private void Update()
	{
		// A new message starts only after the previous one's timer has run out.
		if (this.showTimer <= 0f)
		{
			if (this.messages.Count > 0)
			{
				AchievementBase ach = this.messages.Dequeue();
				this.ShowMSG(ach);
				this.showTimer = this.showAnimationLength;
			}
		}
		else
		{
			this.showTimer -= Time.unscaledDeltaTime;
			// The animation is driven by hand from unscaled time, so it still plays while the game
			// is paused or time scale is zero.
			this.animationSlide["Notification_Slide_Right_Achievement"].time = this.showAnimationLength - this.showTimer;
			this.animationSlide.Sample();
		}
	}

	// Token: 0x0600817F RID: 33151 RVA: 0x000425B7 File Offset: 0x000407B7
	protected IEnumerator RepositionGrid()
	{
		yield return null;
		this.gridRewards.Reposition();
		yield break;
	}

	// Token: 0x04006D23 RID: 27939
	public GameObject uiParent;

	// Token: 0x04006D24 RID: 27940
	public Animation animationSlide;

	// Token: 0x04006D25 RID: 27941
	public UILabel labelUnlockTitle;

	// Token: 0x04006D26 RID: 27942
	public UILabel labelAchievementTitle;

	// Token: 0x04006D27 RID: 27943
	public UIReward prefabReward;

	// Token: 0x04006D28 RID: 27944
	public UIGrid gridRewards;

	// Token: 0x04006D29 RID: 27945
	public UIWidget backgroundRewards;

	// Token: 0x04006D2A RID: 27946
	public int backgroundWidthPerReward = 80;

	// Token: 0x04006D2B RID: 27947
	public int backgroundWidthBase = 20;

	// Token: 0x04006D2C RID: 27948
	private bool _isVisible;

	// Token: 0x04006D2D RID: 27949
	private List<UIReward> allItems = new List<UIReward>();

	// Token: 0x04006D2E RID: 27950
	private bool ShowingMessages;

	// Token: 0x04006D2F RID: 27951
	private float showAnimationLength;

	// Token: 0x04006D30 RID: 27952
	private float showTimer;

	// Token: 0x04006D31 RID: 27953
	private Queue<AchievementBase> messages;
}
