/*
 * Shows a small count badge for one category, chosen by countType. Count adds up matching items
 * for that category from progress, objectives or the store. RefreshCount then turns the number
 * into badge text or hides the badge, and it runs every time the object is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class UINotificationBubble : MonoBehaviour
{
	public enum CountType
	{
		MasteryTitles,
		DailyObjectives,
		Achievements,
		AllAchievements,
		PinataHeroes,
		PinataVisuals,
		PinataTaunts,
		AllPinatas,
		NewUnlockedHeroes,
		AllItems,
		ItemsSkins,
		ItemsStages,
		ItemsTaunts,
		ItemsAvatars,
		ItemsEffects
	}
	
	public UILabel labelCount;
	/// <summary>
	/// When set, a count of exactly 1 hides the badge just like 0.
	/// </summary>
	public bool onlyShowIfGreaterThanOne;
	public CountType countType;

	protected int count;

	private void OnEnable()
	{
		RefreshCount();
	}

	public void RefreshCount()
	{
		count = Count(countType);
		// The label's parent object is what shows or hides. Counts above 9 are capped in the text;
		// for example, 12 shows "9+" and 4 shows "4".
		if (count == 0 || (count == 1 && onlyShowIfGreaterThanOne))
		{
			labelCount.transform.parent.gameObject.SetActive(false);
		}
		else if (count > 9)
		{
			labelCount.text = "9+";
			labelCount.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			labelCount.text = count.ToString();
			labelCount.transform.parent.gameObject.SetActive(true);
		}
	}

	private int CountAchievements()
	{
		int count = 0;
		Dictionary<string, AchievementBase> achievements = AchievementsList.GetAllAchievements();
		foreach (var achievement in achievements)
		{
			// Counts achievements that report they should appear on badges for the main player's
			// platform data.
			if (achievement.Value.ShouldBeDisplayedOnNotificationBubbles(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
				count++;
		}
		return count;
	}

	private int CountDailyObjectives()
	{
		int count = 0;
		if (ObjectivesList.dailyObjectives != null)
		{
			foreach (ObjectiveBase objective in ObjectivesList.dailyObjectives)
			{
				// Counts objectives that are completed but whose rewards are not yet claimed. A
				// null daily list gives 0.
				if (objective.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData) && !objective.GetClaimedRewards(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
					count++;
			}
		}
		return count;
	}

	private int Count(CountType typeToCount)
	{
		switch (typeToCount)
		{
			case CountType.MasteryTitles:
				int masteryTitles = 0;
				foreach (var titleData in MasteryTitlesList.mastryTitles)
				{
					// A mastery title counts once it is completed and not yet marked as
					// visualized.
					if (titleData.Value.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerProgress) && !titleData.Value.Visualized)
					{
						masteryTitles++;
					}
				}
				return masteryTitles;

			case CountType.Achievements:
				return CountAchievements();
			case CountType.DailyObjectives:
				return CountDailyObjectives();
			case CountType.AllAchievements:
				// Daily objectives and achievements are counted separately and added together.
				return CountDailyObjectives() + CountAchievements();

			case CountType.PinataHeroes:
				// This case counts the Effects pinata type.
				return Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Effects);
			case CountType.PinataVisuals:
				return Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Visuals);
			case CountType.PinataTaunts:
				return Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Taunts);
			case CountType.AllPinatas:
				// The sum of the Effects, Visuals and Taunts pinata counts.
				return Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Effects) + Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Visuals) + Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Taunts);

			case CountType.NewUnlockedHeroes:
				int unlocked = 0;
				foreach (HeroInfo character in EntryPoint.GLOBAL_CONFIG.store.characters)
				{
					// A hero counts if it is not unlocked by default, is not a placeholder, is
					// unlocked for the main player and has not yet been marked as visualized.
					if (!character.unlockedByDefault
						&& !character.placeholder
						&& Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, character)
						&& !ProgressionData.GetListItemVisualized(character.CharacterId))
					{
						unlocked++;
					}
				}
				return unlocked;

			//not implemented
			case CountType.AllItems:
			case CountType.ItemsSkins:
			case CountType.ItemsStages:
			case CountType.ItemsTaunts:
			case CountType.ItemsAvatars:
			case CountType.ItemsEffects:
			// Any other enum value also counts 0.
			default:
				return 0;
		}
	}
}
