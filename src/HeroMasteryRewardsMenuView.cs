/*
 * Builds the mastery rewards tab: for levels 1 to 15, it creates one list item from a prefab for
 * each mastery achievement found and shows its first reward. It then selects the first item that
 * is not yet reached, lays out the grid, and shows the character's XP against the current level
 * bracket, both as text and as a progress bar. Items are cleared at the start of each Show, so the
 * list is rebuilt on every visit. CurrentCharacter is set by the details page before this tab
 * shows.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroMasteryRewardsMenuView : TabView
{
	public  UIGrid 							gridRewards;
	public  UIRewardPerMasteryLevel 		prefabUiRewardPerMasteryLevel;
	
	public UILabel							labelCurrentXPprogress;
	public ProgressBarHorseshoeAnimated		progressBarXPLevel;

	public UIScrollView						scrollViewMasteryRewards;

	public CharacterID CurrentCharacter { get; set; }

	private List<UIRewardPerMasteryLevel>			allItems = new List<UIRewardPerMasteryLevel>();

	public override void Show()
	{
		gameObject.SetActive(true);

		base.Show();

		UIGridListsWithPrefabsHelper.ClearGridList(gridRewards, ref allItems);

		// Achievements are looked up by the character ID's enum name followed by the level number,
		// for example "wrestler3" for level 3. Levels with no such achievement get no item.
		for (int i = 1; i <= 15; i++)
		{
			MasteryLevelUpAchievement achievement = (MasteryLevelUpAchievement)AchievementsList.GetAchievement(CurrentCharacter.ToString() + i);
			
			if (achievement != null)
			{
				int level = Singleton<StoreManager>.Instance.GetCharacterLevel(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentCharacter.ToString());

				UIRewardPerMasteryLevel itemReward = UIGridListsWithPrefabsHelper.CreateListItem(gridRewards, prefabUiRewardPerMasteryLevel, ref allItems);
				// Only the first reward of each achievement is shown, together with its level and
				// the character's current level.
				itemReward.Show(achievement.rewards[0], i, level);
			}
		}

		if (allItems.Count > 0)
		{
			// Stays -1 when every item is reached, and then no item is selected.
			int firstNotReached = -1;
			for (int i = 0; i < allItems.Count; i++)
			{
				if (allItems[i].Reached() == false)
				{
					firstNotReached = i;
					break;
				}
			}

			if (firstNotReached != -1)
			{
				BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(mainPlayerIndex, allItems[firstNotReached].selectableWidget);
			}
		}

		UIGridListsWithPrefabsHelper.RepositionGrid(gridRewards, this, scrollViewMasteryRewards);


		// Format XP with thousand separator (comma - ',') for XP needed to reach next level.

		HeroInfo heroInfo  = HeroInfo.GetHeroInfoByID(CurrentCharacter);

		int characterXP             = Singleton<StoreManager>.Instance.GetCharacterXP(Singleton<MenuSelections>.Instance.MainPlayerProgress, heroInfo.characterID.ToString());
		Formulas.XPrequiredBrackets levelBracket = Formulas.MasteryLevelByXP(characterXP);

		labelCurrentXPprogress.text= characterXP.ToString("N0") + " / " + levelBracket._levelCeil.ToString("N0") + " " + Localization.Get("XP");
		// The fill fraction is the XP above the bracket's floor divided by the bracket's width.
		// For example, floor 1000, ceiling 2000 and 1500 XP give 0.5.
		progressBarXPLevel.Show((int)levelBracket._levelNumber, ((float)characterXP - (float)levelBracket._levelFloor) / (levelBracket._levelCeil - levelBracket._levelFloor), 0.2f);
		
		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacter);
	}

	public override void Hide(System.Action onHideDelayed)
	{
		base.Hide(onHideDelayed);
	}
}
