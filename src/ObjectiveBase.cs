/*
 * Daily objective form of an achievement. Its completion, claim and progress are read from and
 * written to StatsManager for the objective itself. The PlatformPlayerData arguments are not used
 * for this state.
 */
using UnityEngine;

public class ObjectiveBase : AchievementBase
{
	public int index = -1;

	public override bool IsCompleted(PlatformPlayerData pData)
	{
		return StatsManager.GetObjectiveCompleted(this);
	}

	public override bool GetClaimedRewards(PlatformPlayerData pData)
	{
		return StatsManager.GetObjectiveClaimed(this);
	}

	public override void SetCurrentProgressCount(PlatformPlayerData pData, int progress, bool showNotification = true)
	{
		// Progress only moves forward; equal values are accepted. With a total of 5 and 2 stored,
		// 7 is clamped to 5 and completes the objective, 3 is stored, and 1 is ignored.
		if (StatsManager.GetObjectiveProgress(this) <= progress)
		{
			int num = Mathf.Clamp(progress, 0, totalProgressCount);
			if (num < totalProgressCount)
			{
				StatsManager.SetObjectiveProgress(this, num);
			}
			else
			{
				Complete(pData, showNotification);
			}
		}
	}

	public override int GetCurrentProgressCount(PlatformPlayerData pData)
	{
		return StatsManager.GetObjectiveProgress(this);
	}

	public override void Complete(PlatformPlayerData pData, bool showNotification)
	{
		StatsManager.SetObjectiveCompleted(this);
		if (showNotification && (bool)GameModeHandler.ActiveMenuController)
		{
			GameModeHandler.ActiveMenuController.ShowAchievementNotification(this);
		}
	}

	public override string DisplayUnlockPopupTitle()
	{
		return Localization.Get("DAILY_OBJECTIVE_COMPLETE", true);
	}

	/// <summary>
	/// A hidden objective is listed only once it has progress or is completed, and its reward is
	/// unclaimed. Any objective that is completed and claimed is never listed.
	/// </summary>
	public override bool ShouldBeDisplayedOnMenus(PlatformPlayerData pData)
	{
		bool result = true;
		if (hidden)
		{
			result = (IsCompleted(pData) || GetCurrentProgressCount(pData) > 0) && !GetClaimedRewards(pData);
		}
		if (IsCompleted(pData) && GetClaimedRewards(pData))
		{
			result = false;
		}
		return result;
	}
}
