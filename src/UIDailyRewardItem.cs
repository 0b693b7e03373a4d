using System;
using UnityEngine;

/// <summary>
/// One day of the daily login rewards: the day number and its reward, shown as collected, ready to
/// collect (today) or not yet reached. Claiming asks the server for today's reward.
/// </summary>
public class UIDailyRewardItem : MonoBehaviour
{
	public UILabel labelDay;
	public UIReward reward;
	public GameObject collected;
	public GameObject readyToCollect;
	public GameObject notYetCollected;

	private bool _claiming;

	public void Refresh(RewardItem rewardItem, int dayNumber)
	{
		if (labelDay)
		{
			labelDay.text = string.Format(Localization.Get("DAY_X"), dayNumber);
		}
		if (reward)
		{
			reward.Refresh(rewardItem);
		}
	}

	public void ShowCollected()
	{
		SetState(true, false, false);
	}

	public void ShowReadyToCollect()
	{
		SetState(false, true, false);
	}

	public void ShowNotYetCollected()
	{
		SetState(false, false, true);
	}

	/// <summary>
	/// Claims today's reward; on success the day shows as collected and onClaimed runs. On failure
	/// the online helper reports the error and the day stays ready to collect.
	/// </summary>
	public void Claim(Action onClaimed)
	{
		if (_claiming)
		{
			return;
		}

		_claiming = true;
		Singleton<OnlineHelper>.Instance.ClaimDailyReward(delegate(bool success)
		{
			_claiming = false;
			if (success)
			{
				ShowCollected();
				onClaimed.InvokeSafe();
			}
		});
	}

	void SetState(bool isCollected, bool isReady, bool isNotYet)
	{
		if (collected) collected.SetActive(isCollected);
		if (readyToCollect) readyToCollect.SetActive(isReady);
		if (notYetCollected) notYetCollected.SetActive(isNotYet);
	}
}
