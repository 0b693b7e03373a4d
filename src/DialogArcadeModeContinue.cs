/*
 * Continue prompt shown after the player loses an arcade match. Refresh draws the run's progress
 * bar and the character's defeated image, then starts a countdown from 9. The countdown pauses
 * while the accept-match dialog is open. When it runs out it behaves as if No was pressed. Yes
 * clears the died flag and reopens the tower-in-progress view, and No closes the prompt and resets
 * the arcade run.
 */
using System.Collections;
using UnityEngine;

public class DialogArcadeModeContinue : BaseMenuView
{
	public UILabel labelCountdown;

	public Animation animationCountdown;

	public UISelectableWidget buttonYes;

	public UISelectableWidget buttonNo;

	public UITexture textureDeadCharacter;

	public SoundEffect soundCountdownEarly;

	public SoundEffect soundCountdownLate;

	public SoundEffect soundContinue;

	public SoundEffect soundContinuePrompt;

	public ProgressBarHorseshoeAnimated progressBarMatches;

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	/// <summary>
	/// Shows 9 first, waits 0.1 seconds for the prompt sound, then ticks once per second down to 1.
	/// Deactivating the GameObject in Hide stops this coroutine, so it cannot auto-select No after
	/// the dialog is closed.
	/// </summary>
	private IEnumerator StartCountdownCR()
	{
		int countDown = 9;
		labelCountdown.text = countDown.ToString();
		yield return new WaitForSeconds(0.1f);
		Singleton<AudioManager>.Instance.PlaySound(soundContinuePrompt);
		while (countDown > 0)
		{
			labelCountdown.text = countDown.ToString();
			animationCountdown.Play();
			// The early sound plays for 8, 7 and 6 only; 9 and 5 down to 1 use the late sound.
			if (countDown > 5 && countDown < 9)
			{
				Singleton<AudioManager>.Instance.PlaySound(soundCountdownEarly);
			}
			else
			{
				Singleton<AudioManager>.Instance.PlaySound(soundCountdownLate);
			}
			yield return new WaitForSeconds(1f);
			countDown--;
			while (BaseMenuController<MainMenuController>.Instance.acceptMatchDialog.gameObject.activeSelf)
			{
				yield return null;
			}
		}
		// Reaching zero counts as declining to continue; the null widget and 0 index are not read
		// by the handler.
		ButtonNo_OnButtonClick(null, 0);
	}

	public override void Refresh()
	{
		base.Refresh();
		ArcadeModeManager.Tower arcadeModeTower = ProgressionData.ArcadeModeTower;
		int arcadeModeCurrentMatchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
		int maxOpponents = ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)arcadeModeTower];
		// The bar fraction is matches cleared over the tower's opponent count; index 3 of 10
		// opponents gives 0.3.
		progressBarMatches.Show(arcadeModeCurrentMatchIndex, (float)arcadeModeCurrentMatchIndex / (float)maxOpponents, 0.2f, maxOpponents);
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(ProgressionData.ArcadeModePlayerCharacterID);
		textureDeadCharacter.mainTexture = heroInfoByID.colorVariations[ProgressionData.ArcadeModePlayerCharacterColorIndex].deadTexture;
		StartCoroutine(StartCountdownCR());
	}

	public override void Show(bool fromHistory)
	{
		base.gameObject.SetActive(value: true);
		base.Show(fromHistory);
		buttonYes.OnButtonClick += ButtonYes_OnButtonClick;
		buttonNo.OnButtonClick += ButtonNo_OnButtonClick;
	}

	private void ButtonYes_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		// Closes this dialog before opening the tower view, so the tower view is not stacked on
		// top of the prompt.
		GameModeHandler.ActiveMenuController.PreviousView();
		ProgressionData.ArcadeModeDiedLastMatch = false;
		Singleton<AudioManager>.Instance.PlaySound(soundContinue);
		GameModeHandler.ActiveMenuController.OpenPage(BaseMenuController<MainMenuController>.Instance.localMenuView.arcadeTowersInProgress);
	}

	private void ButtonNo_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		GameModeHandler.ActiveMenuController.PreviousView();
		// Declining ends the run, so the saved arcade progress is reset.
		ArcadeModeManager.ResetArcadeModeStatsAfterWinningTheWholeThingOrSelectingNoOnContinueScreen();
	}

	public override void Hide(bool isInHistory)
	{
		buttonYes.OnButtonClick -= ButtonYes_OnButtonClick;
		buttonNo.OnButtonClick -= ButtonNo_OnButtonClick;
		base.gameObject.SetActive(value: false);
		base.Hide(isInHistory);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		int mainIndex = mainPlayerIndex;
		if (playerIndex == mainIndex)
		{
			// Back from the main player only closes the dialog; unlike No, it does not reset the
			// run.
			if (btn == MenuInputButton.Back)
			{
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
