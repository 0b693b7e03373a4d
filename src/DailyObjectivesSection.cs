/*
 * Fills the daily objectives tab. ShowSection shows a spinner and asks OnlineHelper to check for
 * daily objectives. Its callback then sets the reset countdown and, if the tab is still visible,
 * fills the list one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyObjectivesSection : AchievementsSection
{
	public UILabel labelResetsInXTime;
	public GameObject loading;
	public GameObject offline;

	public override void PopulateList()
	{
		List<AchievementBase> list = new List<AchievementBase>(10);
		foreach (ObjectiveBase item in ObjectivesList.dailyObjectives)
		{
			list.Add(item);
		}
		LoadAchievements(list);
		notificationBubble.RefreshCount();
	}

	public override void ShowSection()
	{
		loading.SetActive(true);
		Singleton<OnlineHelper>.Instance.CheckForDailyObjectives(delegate
		{
			loading.SetActive(false);

			if(Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.nextDay > 0)
			{
				// nextDay is read as milliseconds after OnlineHelper.EPOCH. A value of 0 or less
				// hides the countdown.
				DateTime resetDate = OnlineHelper.EPOCH.AddMilliseconds(Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.nextDay);
				TimeSpan timeUntilReset = resetDate - Singleton<OnlineHelper>.Instance.GetRealTime();
				labelResetsInXTime.gameObject.SetActive(true);
				// Only the Hours and Minutes parts of the TimeSpan are shown. For example, 3h 5m
				// left prints 03 and 05, and any whole days are dropped.
				labelResetsInXTime.text = string.Format(Localization.Get("RESETS_IN_X"), timeUntilReset.Hours.ToString("00"), timeUntilReset.Minutes.ToString("00"));
			}
			else
			{
				labelResetsInXTime.gameObject.SetActive(false);
			}	
			
			
			// The check runs late because the callback can arrive after the tab was hidden or
			// deactivated.
			if (IsVisible && base.gameObject.activeInHierarchy)
			{
				if (ObjectivesList.dailyObjectives.Count > 0)
				{
					offline.SetActive(false);
					StartCoroutine(PopulateDelayedCR());
				}
				else
					offline.SetActive(true);
			}
		});
	}

	private IEnumerator PopulateDelayedCR()
	{
		yield return null;
		PopulateList();
	}
}
