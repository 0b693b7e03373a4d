/*
 * In-game pause menu that sets its buttons, labels and input help for one of two cases: playback
 * of a finished replay (local or online, live or not) or an ordinary paused match. While it is
 * open, it hands menu control to the player who pressed pause, and puts the earlier main player
 * back on resume or quit. Show subscribes the copy-match-id handler and Hide removes it. A stored
 * coroutine handle lets only one clipboard copy run per three-second window.
 */
using System.Collections;
using UnityEngine;

public class PauseMenuView : BaseMenuView
{
	public UIGrid buttonParentGrid;
	public UISelectableWidget buttonPracticeSettings;
	public UISelectableWidget buttonGraphicSettings;
	public UISelectableWidget buttonCharacterMoves;
	public UISelectableWidget buttonRestartReplay;
	public UILabel labelRestartReplay;
	public UISelectableWidget buttonSaveReplay;
	public BaseMenuView practiceSettingsPage;
	public BaseMenuView settingsPage;
	public BaseMenuView characterMovesListPage;
	public UIInputMappings uiInputMappings;
	public UILabel labelPaused;
	public NetworkPlayerIDLabel labelPlayerName;
	public UIInput inputOnlineMatchId;
	public UISelectableWidget buttonCopyMatchId;
	public LoadingscreenInfo partymodeGameInfo;
	public GraphicSettingsMenuView graphicsSettingsView;

	private bool _onlineReplaySaved;
	private Coroutine _copyToClipboardCoroutine;

	private int originalMainPlayer;

	/// <summary>
	/// fromHistory is true when coming back from a sub-page. The original main player is saved only
	/// on a fresh open, so coming back does not overwrite it with the pauser's index.
	/// </summary>
	public override void Show(bool fromHistory)
	{
		if (!fromHistory)
		{
			originalMainPlayer = BaseMenuView.mainPlayerIndex;
			if (GameplayController.Instance.PlayerIndexLastPressedPause >= 0)
			{
				BaseMenuView.mainPlayerIndex = GameplayController.Instance.PlayerIndexLastPressedPause;
			}
		}
		this.buttonGraphicSettings.gameObject.SetActive(false);
		base.gameObject.SetActive(true);
		base.Show(fromHistory);
		// Deactivating the GameObject in Hide stops its coroutines, so a leftover handle is
		// cleared here; otherwise the copy button would stay blocked.
		_copyToClipboardCoroutine = null;
		MatchReplay matchReplay = GameplayController.Instance.MatchReplay;
		// A replay that exists but is not recording is being played back. A null replay or one
		// still recording is shown as a normal paused match.
		if (matchReplay != null && !matchReplay.IsRecording)
		{
			uiInputMappings.ShowReplayControls();
			this.buttonCharacterMoves.gameObject.SetActive(false);
			this.buttonRestartReplay.gameObject.SetActive(true);
			this.buttonPracticeSettings.gameObject.SetActive(false);
			this.buttonSaveReplay.gameObject.SetActive(false);
			if (matchReplay.IsOnlineReplay)
			{
				this.labelRestartReplay.text = Localization.Get("RESTART_MATCH", true);
				this.inputOnlineMatchId.gameObject.SetActive(true);
				this.inputOnlineMatchId.value = matchReplay.MatchReplayMeta.matchId;
				if (matchReplay.IsLiveMatch)
				{
					this.labelPaused.text = Localization.Get("LIVE_MATCH", true);
					this.labelPlayerName.gameObject.SetActive(false);
				}
				else
				{
					this.labelPaused.text = Localization.Get("ONLINE_MATCH_PAUSED", true);
					this.labelPlayerName.gameObject.SetActive(false);
					if(!_onlineReplaySaved)
					{
						this.buttonSaveReplay.gameObject.SetActive(true);
					}
				}
				this.buttonCopyMatchId.gameObject.SetActive(true);
				// Hide removes this handler, so each Show adds it back.
				this.buttonCopyMatchId.OnButtonClick += this.ButtonCopyMatchId_OnButtonClick;

			}
			else
			{
				this.labelRestartReplay.text = Localization.Get("RESTART_REPLAY", true);
				this.inputOnlineMatchId.gameObject.SetActive(false);
				this.labelPaused.text = Localization.Get("REPLAY_PAUSED", true);
				this.labelPlayerName.gameObject.SetActive(false);
			}
		}
		else
		{
			PlayerSetup playerSetup = null;
			int num = -1;
			// The pausing player's setup is used if known; otherwise the main player's. num is the
			// index used for the label and keyboard layout.
			if (GameplayController.Instance.PlayerIndexLastPressedPause >= 0)
			{
				num = GameplayController.Instance.PlayerIndexLastPressedPause;
				playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(num);
			}
			else
			{
				num = Singleton<MenuSelections>.Instance.MainPlayerSetupIndex;
				playerSetup = Singleton<MenuSelections>.Instance.MainPlayerSetup;
			}
			if (!playerSetup.IsUsingJoystick())
			{
				// Only index 0 gets isPlayer true; for example, num 1 shows the keyboard layout
				// with false.
				bool isPlayer = num == 0;
				uiInputMappings.ShowKeyboardControls(isPlayer);
			}
			else
			{
				uiInputMappings.ShowInputs();
			}
			this.buttonPracticeSettings.gameObject.SetActive(Singleton<MenuSelections>.Instance.GameMode == GameMode.Practice);
			this.buttonRestartReplay.gameObject.SetActive(false);
			this.labelPaused.text = Localization.Get("GAME_PAUSED", true);
			this.labelPlayerName.gameObject.SetActive(true);
			if (Singleton<MenuSelections>.Instance.MultiAccountSupport)
			{
				this.labelPlayerName.SetPlayerName(playerSetup.PlayerName, playerSetup.VerifiedOnlineAccount);
			}
			else
			{
				// Without multi-account support the label is positional; for example, num 0 gives
				// "P1".
				this.labelPlayerName.SetPlayerName("P" + (num + 1), false);
			}
		}

		if(Singleton<MenuSelections>.Instance.GameMode == GameMode.Party)
        {
			partymodeGameInfo.gameObject.SetActive(true);
			partymodeGameInfo.title.text = Localization.Get(GameModeHandler.GetPartyGameModeName(Singleton<MenuSelections>.Instance.CurrentPartyMode), true);
			partymodeGameInfo.description_1.text = Localization.Get(GameModeHandler.GetPartyGameModeDescription(Singleton<MenuSelections>.Instance.CurrentPartyMode, 0), true);
			partymodeGameInfo.description_2.text = Localization.Get(GameModeHandler.GetPartyGameModeDescription(Singleton<MenuSelections>.Instance.CurrentPartyMode, 1), true);
			partymodeGameInfo.gameModeTexture.mainTexture = GameModeHandler.GetPartyModeTexture(Singleton<MenuSelections>.Instance.CurrentPartyMode);
		}

		// Buttons were just shown or hidden above, so the grid must lay out again to close the
		// gaps.
		this.buttonParentGrid.Reposition();
		BaseMenuController<InGameMenuController>.Instance.HideKillInfoUI();
	}

	public override void Hide(bool isInHistory)
	{
		this.buttonCopyMatchId.OnButtonClick -= this.ButtonCopyMatchId_OnButtonClick;
		base.Hide(isInHistory);
		base.gameObject.SetActive(false);
	}

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public void RestartReplay()
	{
		GameplayController.Instance.RestartReplay(0, false);
	}

	/// <summary>
	/// Start and Back both resume play. Every other button goes to the base menu handling.
	/// </summary>
	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		switch (btn)
		{
			case MenuInputButton.Start:
			case MenuInputButton.Back:
				this.ReturnToGameplay();
				return;
		}
		base.HandleButtonPress(playerIndex, btn);
	}

	private void ReturnToGameplay()
	{
		// Resume is ignored until more than one frame has passed since pausing. For example,
		// paused at frame 100: a press at frame 101 gives 1 and is ignored, while frame 102
		// resumes. So a press in the pausing frame or the next cannot unpause at once.
		if (Time.frameCount - GameplayController.Instance.PausedAtFrame > 1)
		{
			this.ClearSelections();
			BaseMenuView.mainPlayerIndex = originalMainPlayer;
			GameplayController.Instance.PauseGame(false, true);
		}
	}

	public void SaveAsLocalReplay()
	{
		// Saving needs the debug flag, a replay in playback, and no FilePath, meaning the replay
		// was not loaded from a file.
		if (GameplayController.DEBUG.saveReplays)
		{
			MatchReplay matchReplay = GameplayController.Instance.MatchReplay;
			if (matchReplay != null && !matchReplay.IsRecording && string.IsNullOrEmpty(matchReplay.FilePath))
			{
				string text = matchReplay.Save(true);
				// The save button is about to be hidden, so selection moves to the first start
				// item.
				if (this.startSelectedList.Length != 0)
				{
					this.SetSelectedObject(BaseMenuView.mainPlayerIndex, this.startSelectedList[0], true);
				}
				this.buttonSaveReplay.gameObject.SetActive(false);
				this.buttonParentGrid.Reposition();
				// An empty result is treated as success. It sets _onlineReplaySaved, which keeps
				// the save button hidden on later Shows. Any other text is shown as the dialog
				// message.
				if (string.IsNullOrEmpty(text))
				{
					BaseMenuController<InGameMenuController>.Instance.ShowMessageDialog(Localization.Get("ONLINE_REPLAY_SAVED", true), true);
					_onlineReplaySaved = true;
				}
				else
				{
					BaseMenuController<InGameMenuController>.Instance.ShowMessageDialog(text, true);
				}
			}
		}
	}

	private IEnumerator CopyTextToClipboard()
	{
		NGUITools.clipboard = this.inputOnlineMatchId.value;
		GameModeHandler.ActiveMenuController.ShowNotification(
			Localization.Get("COPY_TO_CLIPBOARD_TITLE", true),
			Localization.Get("COPY_TO_CLIPBOARD_MSG", true),
			null);
		// A realtime wait does not depend on Time.timeScale, so the window runs while paused.
		// Clearing the handle afterwards allows another copy.
		yield return new WaitForSecondsRealtime(3);
		_copyToClipboardCoroutine = null;
	}

	public void ResumeButton_OnButtonClick()
	{
		ReturnToGameplay();
	}

	public void QuitButton_OnButtonClick()
	{
		string message = Localization.Get("ARE_YOU_SURE_QUIT", true);
		// Leaving counts as a penalty only in a started ranked session with a non-empty match id.
		// Then a loss warning is added on a new line.
		bool isPenaltyGame = Singleton<NORDEVEXMultiplayer>.Instance.IsStarted
			&& Singleton<NORDEVEXMultiplayer>.Instance.GameType == MultiplayerGameType.RankedMatch
			&& !string.IsNullOrEmpty(Singleton<NORDEVEXMultiplayer>.Instance.MatchId);
		if (isPenaltyGame)
		{
			message += "\n" + Localization.Get("CREDITED_WITH_LOSS", true);
		}
		GameModeHandler.ActiveMenuController.ShowConfirmDialog(
			message,
			(ConfirmModalDialog dlg) => {
				BaseMenuView.mainPlayerIndex = originalMainPlayer;
				if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
				{
					Singleton<NORDEVEXMultiplayer>.Instance.Stop(SessionFinishReason.LeftLobby, true);
				}
				EntryPoint.Instance.LoadMainMenu(true, null, false);
			},
			(ConfirmModalDialog dlg) => {
				// On No, the controller goes back to the previous view.
				GameModeHandler.ActiveMenuController.PreviousView();
			}, Localization.Get("YES", true), Localization.Get("NO", true), true);
	}

	public void PracticeOptions_OnButtonClick(UISelectableWidget btn, int playerIndex)
	{
		GameModeHandler.ActiveMenuController.OpenPage(this.practiceSettingsPage);
	}

	public void GrpahicSettings_OnButtonClick(UISelectableWidget btn, int playerIndex)
    {
		GameModeHandler.ActiveMenuController.OpenPage(this.graphicsSettingsView);
	}

	public void Settings_OnButtonClick(UISelectableWidget btn, int playerIndex)
	{
		GameModeHandler.ActiveMenuController.OpenPage(this.settingsPage);
	}

	public void CharacterMovesList_OnButtonClick(UISelectableWidget btn, int playerIndex)
	{
		GameModeHandler.ActiveMenuController.OpenPage(this.characterMovesListPage);
	}

	private void ButtonCopyMatchId_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		// Clicks during the three-second window after a copy are ignored.
		if(_copyToClipboardCoroutine != null)
		{
			return;
		}
		_copyToClipboardCoroutine = StartCoroutine(CopyTextToClipboard());
	}
}
