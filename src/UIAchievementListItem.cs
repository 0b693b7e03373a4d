using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One achievement in the achievements list: title, description, progress and rewards. Once it is
/// completed, clicking it claims its rewards.
/// </summary>
public class UIAchievementListItem : MonoBehaviour
{
	public UISelectableWidget thisSelectableWidgetButton;
	public UILabel labelTitle;
	public UILabel labelDescription;
	public UILabel labelProgress;
	public UISlider sliderProgress;
	public UIGrid gridRewards;
	public UIReward prefabReward;
	public GameObject completed;
	public GameObject claimed;
	public GameObject readyToClaim;

	private List<UIReward> _rewardItems = new List<UIReward>();

	public AchievementBase CurrentAchievement { get; private set; }

	private void Awake()
	{
		thisSelectableWidgetButton.OnButtonClick += Button_OnButtonClick;
	}

	private void OnDestroy()
	{
		thisSelectableWidgetButton.OnButtonClick -= Button_OnButtonClick;
	}

	public void Refresh(AchievementBase achievement)
	{
		CurrentAchievement = achievement;
		PlatformPlayerData pData = Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData;

		labelTitle.text = achievement.DisplayTitleName();
		labelDescription.text = achievement.DisplayDescription();

		int total = Mathf.Max(1, achievement.TotalProgressCount);
		int current = Mathf.Min(achievement.GetCurrentProgressCount(pData), total);
		if (labelProgress)
		{
			labelProgress.text = current + "/" + total;
		}
		if (sliderProgress)
		{
			sliderProgress.value = (float)current / total;
		}

		bool isCompleted = achievement.IsCompleted(pData);
		bool isClaimed = achievement.GetClaimedRewards(pData);
		bool hasRewards = achievement.rewards != null && achievement.rewards.Count > 0;
		if (completed) completed.SetActive(isCompleted);
		if (claimed) claimed.SetActive(isCompleted && isClaimed && hasRewards);
		if (readyToClaim) readyToClaim.SetActive(isCompleted && !isClaimed && hasRewards);

		if (gridRewards && prefabReward)
		{
			UIGridListsWithPrefabsHelper.ClearGridList(gridRewards, ref _rewardItems);
			if (hasRewards)
			{
				foreach (RewardItem reward in achievement.rewards)
				{
					UIGridListsWithPrefabsHelper.CreateListItem(gridRewards, prefabReward, ref _rewardItems).Refresh(reward);
				}
			}
			gridRewards.repositionNow = true;
		}
	}

	void Button_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		if (CurrentAchievement == null)
		{
			return;
		}

		PlatformPlayerData pData = Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData;
		if (!CurrentAchievement.IsCompleted(pData) || CurrentAchievement.GetClaimedRewards(pData)
			|| CurrentAchievement.rewards == null || CurrentAchievement.rewards.Count == 0)
		{
			return;
		}

		// The claim shows at once; a failed server update reverts it and refreshes the row again.
		pData.SetAchievementClaimed(CurrentAchievement.ID, delegate(bool success, List<ServerRewardItem> rewards)
		{
			if (this)
			{
				Refresh(CurrentAchievement);
			}
		});
		Refresh(CurrentAchievement);
	}
}
