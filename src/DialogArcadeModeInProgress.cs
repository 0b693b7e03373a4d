/*
 * Dialog offered when a saved arcade run exists: it shows the run's tower, progress and character
 * and offers to resume or start over. Show subscribes the buttons and refreshes from
 * ProgressionData, and Hide unsubscribes them. Resuming a run whose match index has reached the
 * tower's opponent count opens the win screen and resets the run, and any other index reopens the
 * tower view. Starting over resets the run before handing off to the local menu's new arcade mode
 * flow.
 */
using UnityEngine;

public class DialogArcadeModeInProgress : BaseMenuView
{
	public UISelectableWidget buttonResume;

	public UISelectableWidget buttonStartNew;

	public UITexture texturePlayerCharacter;

	public UILabel labelTowerTitle;

	public ProgressBarHorseshoeAnimated progressBarMatches;

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public override void Refresh()
	{
		base.Refresh();
		ArcadeModeManager.Tower arcadeModeTower = ProgressionData.ArcadeModeTower;
		// The localized format takes the tower difficulty text as its single argument.
		labelTowerTitle.text = string.Format(Localization.Get("X_TOWER"), ArcadeModeManager.TextTowerDifficulty(arcadeModeTower));
		int arcadeModeCurrentMatchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
		int maxOpponents = ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)arcadeModeTower];
		// Fraction of the tower cleared; for example 5 matches cleared of 10 gives 0.5.
		progressBarMatches.Show(arcadeModeCurrentMatchIndex, (float)arcadeModeCurrentMatchIndex / (float)maxOpponents, 0.2f, maxOpponents);
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(ProgressionData.ArcadeModePlayerCharacterID);
		texturePlayerCharacter.mainTexture = heroInfoByID.colorVariations[ProgressionData.ArcadeModePlayerCharacterColorIndex].HUDTexture;
	}

	public override void Show(bool fromHistory)
	{
		base.gameObject.SetActive(value: true);
		base.Show(fromHistory);
		buttonResume.OnButtonClick += ButtonResume_OnButtonClick;
		buttonStartNew.OnButtonClick += ButtonStartNew_OnButtonClick;
		Refresh();
	}

	private void ButtonResume_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		// The dialog is closed first so the next page opens from the view underneath it.
		GameModeHandler.ActiveMenuController.PreviousView();
		int arcadeModeCurrentMatchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
		ArcadeModeManager.Tower arcadeModeTower = ProgressionData.ArcadeModeTower;
		// An index at or past the opponent count means every match of the tower was won, so
		// resuming goes straight to the ending.
		if (arcadeModeCurrentMatchIndex >= ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)arcadeModeTower])
		{
			GameModeHandler.ActiveMenuController.OpenPage(BaseMenuController<MainMenuController>.Instance.localMenuView.dialogArcadeModeWinScreen);
			ArcadeModeManager.ResetArcadeModeStatsAfterWinningTheWholeThingOrSelectingNoOnContinueScreen();
		}
		else
		{
			GameModeHandler.ActiveMenuController.OpenPage(BaseMenuController<MainMenuController>.Instance.localMenuView.arcadeTowersInProgress);
		}
	}

	private void ButtonStartNew_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		// The old run is reset before the new arcade mode flow begins, so that flow does not see
		// the saved run.
		ArcadeModeManager.ResetArcadeModeStatsAfterWinningTheWholeThingOrSelectingNoOnContinueScreen();
		GameModeHandler.ActiveMenuController.PreviousView();
		BaseMenuController<MainMenuController>.Instance.localMenuView.StartNewArcadeMode();
	}

	public override void Hide(bool isInHistory)
	{
		buttonResume.OnButtonClick -= ButtonResume_OnButtonClick;
		buttonStartNew.OnButtonClick -= ButtonStartNew_OnButtonClick;
		base.gameObject.SetActive(value: false);
		base.Hide(isInHistory);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		int mainIndex = mainPlayerIndex;
		if (playerIndex == mainIndex)
		{
			if (btn == MenuInputButton.Back)
			{
				// Back from the main player closes the dialog without changing the saved run.
				GameModeHandler.ActiveMenuController.PreviousView();
			}
			else
			{
				base.HandleButtonPress(playerIndex, btn);
			}
		}
		else
		{
			base.HandleButtonPress(playerIndex, btn);
		}
	}
}
