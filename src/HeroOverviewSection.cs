/*
 * Fills the overview tab of the hero details page. It marks the character's list item as viewed,
 * wires the stats mode option, shows the character's stats, the unlocked-items and mastery
 * progress bars, and the reward for the next mastery level. The character ID is always read
 * through the parent view, so the cached parent must be set before anything else uses it. Changing
 * the mode option rebuilds only the character stats.
 */
using UnityEngine;

public class HeroOverviewSection : TabView
{
	public UICharacterStats		characterStats;

	public UIOptionsButton      optionMode;

	public UnityEngine.GameObject loading;

	public  ProgressBarHorseshoeAnimated	progressBarHeroMastery;
	public  ProgressBarHorseshoeAnimated	progressBarItemsUnlocked;

	public  UILabel 						labelTotalXP;
	public  UILabel 						labelNextLevelXP;
	public  UILabel 						labelNextReward;
	public  UILabel 						labelNextRewardCurrency;

	private HeroDetailsMenuView _parentView;

	public CharacterID CurrentCharacterID
	{
		// Reads through _parentView, which is null until the first Show, so the property must not
		// be used before then.
		get { return _parentView.CurrentCharacterID; }
	}

	public override void Show()
	{
		// This must come first, because the next line already reads CurrentCharacterID through the
		// parent view.
		_parentView = parentMenuView as HeroDetailsMenuView;

		ProgressionData.SetListItemVisualized(CurrentCharacterID.ToString());

		// When online features are hidden, the option's parent row is hidden, and stats then use
		// mode false because the option is no longer active in the hierarchy.
		if (!GameplayController.DEBUG.hideOnlineFeatures)
		{
			optionMode.OnOptionChanged += OptionCharacter_OnOptionChanged;
		}
		else
		{
			optionMode.transform.parent.gameObject.SetActive(false);
		}

		base.Show();

		_parentView.uiInputTips.Reposition();

		LoadStats();

		BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(mainPlayerIndex, optionMode);
		BaseMenuController<MainMenuController>.Instance.characterShowcase.FocusOnTarget(BaseMenuController<MainMenuController>.Instance.characterShowcase.focusPointCharacter);
	}
	
	public override void Hide(System.Action onHideDelayed)
	{
		// The handler is removed even when it was never added. Removing a handler that is not
		// subscribed does nothing for a C# event.
		optionMode.OnOptionChanged -= OptionCharacter_OnOptionChanged;

		base.Hide(onHideDelayed);
	}
	
	private void LoadStats()
	{
		characterStats.gameObject.SetActive(true);
		
		UpdateCharacterStats();
		UpdateCharacterProgressionStats();
	}

	private void UpdateCharacterProgressionStats()
	{
		int totalPerCharacter    = 0;
		int unlockedPerCharacter = 0;

		totalPerCharacter = Singleton<StoreManager>.Instance.ItemsPerCharacter(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentCharacterID, out unlockedPerCharacter);
		
		// The fill is unlocked over total. For example, 3 of 12 items gives 0.25.
		progressBarItemsUnlocked.Show(unlockedPerCharacter, ((float) unlockedPerCharacter / (float)totalPerCharacter), 0.2f, totalPerCharacter);

		int characterXP             = Singleton<StoreManager>.Instance.GetCharacterXP(Singleton<MenuSelections>.Instance.MainPlayerProgress, CurrentCharacterID.ToString());
		Formulas.XPrequiredBrackets levelBracket = Formulas.MasteryLevelByXP(characterXP);

		labelTotalXP.text 		= characterXP.ToString("N0");
		labelNextLevelXP.text	= levelBracket._levelCeil.ToString("N0");
		// Same fraction as the mastery tab: (XP minus bracket floor) divided by (ceiling minus
		// floor).
		progressBarHeroMastery.Show((int) levelBracket._levelNumber, (((float)characterXP - (float)levelBracket._levelFloor) / (levelBracket._levelCeil - levelBracket._levelFloor)), 0.4f);

		ShowRewardForNextLevel(levelBracket._levelNumber);
	}

	private void ShowRewardForNextLevel(int currentCharacterLevel)
	{
		RewardItem reward = null;

		// Scans the achievements from the current level up to 15 and takes the first reward whose
		// required level is above the current one. For example, at level 3 the first achievement
		// requiring level 4 or more is used. If none is found, the reward row is hidden.
		for (int i = currentCharacterLevel; i <= 15; i++)
		{
			MasteryLevelUpAchievement achievement = (MasteryLevelUpAchievement)AchievementsList.GetAchievement(CurrentCharacterID.ToString() + i);
			if (achievement != null && currentCharacterLevel < achievement.masteryLevelRequired)
			{
				reward = achievement.rewards[0];
				break;
			}
		}

		if (reward == null)
		{
			labelNextReward.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			labelNextReward.transform.parent.gameObject.SetActive(true);

			// Coin and gem rewards use a separate currency label. Any other reward uses the plain
			// label, and only one of the two is ever visible.
			if (reward is RewardCoins || reward is RewardGems)
			{
				labelNextReward.gameObject.SetActive(false);
				labelNextRewardCurrency.gameObject.SetActive(true);
				labelNextRewardCurrency.text = reward.DisplayName();
			}
			else
			{
				labelNextReward.gameObject.SetActive(true);
				labelNextRewardCurrency.gameObject.SetActive(false);
				labelNextReward.text = reward.DisplayName();
			}
		}
	}

	
	void UpdateCharacterStats()
	{
		HeroInfo charInfo = EntryPoint.GLOBAL_CONFIG.store.GetHeroInfo(CurrentCharacterID.ToString());
		if (charInfo != null)
		{
			bool mode = false;
			// Mode stays false unless the option is present and active in the hierarchy.
			if (optionMode && optionMode.gameObject.activeInHierarchy)
			{
				// participation mode
				mode = (optionMode.CurrentOptionIndex == 0);
			}
			
			characterStats.UpdateData(Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats, charInfo, mode);
		}
	}

	void OptionCharacter_OnOptionChanged(int arg1, string arg2)
	{
		UpdateCharacterStats();
	}
}
