/*
 * Dialog for watching a recorded match by its ID. Setup supplies what Show reads: the ID, the
 * recorded version, up to four player profile buttons and the stage panel. Show enables the view
 * button only when that version equals the running config version, and subscribes the button
 * handlers that Hide removes. Clicking view downloads the replay and restores the UI when the
 * download finishes. If the dialog is still visible, it then starts the replay through LoadMatch,
 * which sets GameplayController's static replay fields and loads gameplay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ViewMatchDialog : BaseMenuView
{
	public UISelectableWidget buttonViewMatch;
	public UIInput inputMatchId;
	public UILabel labelMessage;
	public UILabel labelError;
	public GameObject loading;
	public GameObject labelViewMatch;

	//Extra Game Info Panel
	public UIWidget backgroundCenter;
	public UIGrid gridViewPlayers;
	public UISelectableWidget button1;
	public UIReplayPlayerProfile profile1;
	public UISelectableWidget button2;
	public UIReplayPlayerProfile profile2;
	public UISelectableWidget button3;
	public UIReplayPlayerProfile profile3;
	public UISelectableWidget button4;
	public UIReplayPlayerProfile profile4;
	//Extra Game Info Panel

	bool _isDownloadingMatch = false;

	List<MatchReplayPlayer> _players;
	string _version = "";

	//Extra Game Info Panel
	public UILabel stageName;
	public UITexture stageIcon;
	//Extra Game Info Panel

	public override void Show(bool fromHistory)
	{
		_isDownloadingMatch = false;

		gameObject.SetActive(true);
		base.Show(fromHistory);

		labelMessage.gameObject.SetActive(false);
		labelError.gameObject.SetActive(false);
		loading.SetActive(false);
		labelViewMatch.SetActive(true);

		// The recorded version comes from Setup. On a mismatch the button stays disabled and the
		// error text names the recorded version.
		if (_version == EntryPoint.PRELOADED_CONFIG.version)
		{
			buttonViewMatch.SetEnabled(true);
			buttonViewMatch.OnButtonClick += ButtonViewMatch_OnButtonClick;
		}
		else
		{
			buttonViewMatch.SetEnabled(false);
			labelError.text = string.Format(Localization.Get("RECORDED_USING_OLDER_VERSION_X"), _version);
			labelError.gameObject.SetActive(true);
		}

		//Extra Game Info Panel
		if(_players != null)
		{
			// Player buttons are wired only when Setup gave a list; Hide removes these handlers
			// either way.
			button1.OnButtonClick += ButtonViewP1_OnButtonClick;
			button2.OnButtonClick += ButtonViewP2_OnButtonClick;
			button3.OnButtonClick += ButtonViewP3_OnButtonClick;
			button4.OnButtonClick += ButtonViewP4_OnButtonClick;
		}
		//Extra Game Info Panel
	}

	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	public override void Hide(bool isInHistory)
	{
		// Pairs with Show's subscriptions so a later Show does not add a second handler.
		buttonViewMatch.OnButtonClick -= ButtonViewMatch_OnButtonClick;
		
		//Extra Game Info Panel
		button1.OnButtonClick -= ButtonViewP1_OnButtonClick;
		button2.OnButtonClick -= ButtonViewP2_OnButtonClick;
		button3.OnButtonClick -= ButtonViewP3_OnButtonClick;
		button4.OnButtonClick -= ButtonViewP4_OnButtonClick;
		//Extra Game Info Panel

		base.Hide(isInHistory);
		gameObject.SetActive(false);
	}

	void InputMatchID_OnSelectChangeEvent(bool obj)
	{

	}

	/// <summary>
	/// Copies the virtual-keyboard text into the ID field, then moves the main player's selection
	/// from the text field to the view button.
	/// </summary>
	void ConsoleInterface_OnVirtualKeyboardInput(string obj)
	{
		inputMatchId.value = obj;
		RemoveSelection(mainPlayerIndex, inputMatchId.gameObject.GetComponent<UISelectableTextField>());
		SetSelectedObject(mainPlayerIndex, buttonViewMatch);
	}
	 
	/// <summary>
	/// Each shown profile resets backgroundCenter's height to that profile's vertical distance from
	/// its parent's origin plus 270, so the last shown one wins. With three players and profile3 at
	/// y = -400, the height is 670. With a null or empty list the height is left as it was.
	/// </summary>
	public void Setup(string matchId, string version, List<MatchReplayPlayer> players, string level)
	{
		//Extra Game Info Panel
		inputMatchId.value = matchId;
		_players = players;
		_version = version;
		if(_players != null)
		{
			if(players.Count > 0)
			{
				button1.gameObject.SetActive(true);
				profile1.UpdateProfile(players[0]);
				backgroundCenter.height = (int)Mathf.Abs(profile1.transform.localPosition.y) + 270;
			}else{
				button1.gameObject.SetActive(false);
			}
			if(players.Count > 1)
			{
				button2.gameObject.SetActive(true);
				profile2.UpdateProfile(players[1]);
				backgroundCenter.height = (int)Mathf.Abs(profile2.transform.localPosition.y) + 270;
			}else{
				button2.gameObject.SetActive(false);
			}
			if(players.Count > 2)
			{
				button3.gameObject.SetActive(true);
				profile3.UpdateProfile(players[2]);
				backgroundCenter.height = (int)Mathf.Abs(profile3.transform.localPosition.y) + 270;
			}else{
				button3.gameObject.SetActive(false);
			}
			if(players.Count > 3)
			{
				button4.gameObject.SetActive(true);
				profile4.UpdateProfile(players[3]);
				backgroundCenter.height = (int)Mathf.Abs(profile4.transform.localPosition.y) + 270;
			}else{
				button4.gameObject.SetActive(false);
			}
		}else{
			button1.gameObject.SetActive(false);
			button2.gameObject.SetActive(false);
			button3.gameObject.SetActive(false);
			button4.gameObject.SetActive(false);
		}

		// The level lookup is skipped for a null or empty name. Missing stage info hides the stage
		// panel, which is the label's parent.
		StageInfo stageInfo = null;
		if(!string.IsNullOrEmpty(level)){
			stageInfo = EntryPoint.GLOBAL_CONFIG.GetLevelInfo(level);
		}
		if(stageInfo)
		{
			stageName.transform.parent.gameObject.SetActive(true);
			stageName.text = Localization.Get(stageInfo.displayName);
			stageIcon.mainTexture = stageInfo.levelSelectLargeThumb;
		}else{
			stageName.transform.parent.gameObject.SetActive(false);
		}
		//Extra Game Info Panel

	}

	/// <summary>
	/// The version is checked again here against the downloaded metadata; the mismatch message is
	/// not localized.
	/// </summary>
	void LoadMatch(MatchReplay replay, bool watchLive = false)
	{
		if (replay.MatchReplayMeta.version == EntryPoint.PRELOADED_CONFIG.version)
		{
			GameplayController.START_WITH_REPLAY = replay;
			if (watchLive)
			{
				// Live viewing starts 2 × uploadReplayInputsAfter frames before the last recorded
				// one. For example, 1000 frames with uploadReplayInputsAfter 60 gives frame 879. A
				// result of 0 or less leaves START_REPLAY_AT_FRAME unchanged.
				int atFrame = replay.MatchReplayMeta.framesCount - 1 - 2 * EntryPoint.PRELOADED_CONFIG.serverOptions.uploadReplayInputsAfter;
				if (atFrame > 0)
				{
					GameplayController.START_REPLAY_AT_FRAME = atFrame;
				}
			}

			Singleton<MenuSelections>.Instance.CurrentLevel = EntryPoint.GLOBAL_CONFIG.GetLevelInfo(replay.MatchReplayMeta.level);
			BaseMenuController<MainMenuController>.Instance.UpdateBackgroundTextureToCurrentLevel();

			// An empty player list counts as loaded. Otherwise gamertags are requested before
			// gameplay loads.
			bool loaded = true;
			for (int i = 0; i < replay.MatchReplayPlayers.Count; i++)
			{
				if (!replay.MatchReplayPlayers[i].playerNameLoaded)
				{
					loaded = false;
					break;
				}
			}

			replay.GamerTagLoaded = loaded;
			if (!loaded)
			{
				replay.LoadPlayerGamertags();
			}


			EntryPoint.Instance.LoadGamePlay();
		}
		else
		{
			BaseMenuController<MainMenuController>.Instance.ShowMessageDialog("Replay is recorded using version " + replay.MatchReplayMeta.version + " and can't be played.", false, delegate
			{
				BaseMenuController<MainMenuController>.Instance.CloseAllDialogs();
			});
		}
	}

	/// <summary>
	/// Ignores clicks during a download and when the ID is blank or whitespace. The untrimmed value
	/// is what gets downloaded.
	/// </summary>
	void ButtonViewMatch_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		if (_isDownloadingMatch)
		{
			return;
		}
		if (String.IsNullOrEmpty(inputMatchId.value.Trim()))
		{
			return;
		}

		MatchReplay replay = new MatchReplay(inputMatchId.value);

		labelError.gameObject.SetActive(false);
		labelMessage.text = Localization.Get("DOWNLOADING_MATCH");
		labelMessage.gameObject.SetActive(true);
		_isDownloadingMatch = true;
		labelViewMatch.SetActive(false);
		loading.SetActive(true);

		replay.DownloadReplay(delegate(bool success)
		{
			// The UI is restored whether or not the dialog is still open. The result is used only
			// while the dialog is visible, so closing it mid-download drops the replay.
			_isDownloadingMatch = false;
			loading.SetActive(false);
			labelViewMatch.SetActive(true);
			labelMessage.gameObject.SetActive(false);

			if (IsVisible())
			{
				if (success)
				{
					Singleton<OnlineHelper>.Instance.NeedToRefreshPlayerProgress = true;
					if (replay.IsLiveMatch)
					{
						// A live match offers both choices: one callback loads from the first
						// frame, the other near the live end.
						GameModeHandler.ActiveMenuController.ShowConfirmDialog(Localization.Get("VIEW_MATCH"), delegate(ConfirmModalDialog dlg)
						{
							LoadMatch(replay);
						},
						delegate(ConfirmModalDialog dlg)
						{
							LoadMatch(replay, true);
						}, Localization.Get("FROM_BEGINNING"), Localization.Get("LIVE"), false);
					}
					else
					{
						LoadMatch(replay);
					}
				}
				else
				{
					labelError.text = Localization.Get("ERROR_DOWNLOADING_MATCH");
					labelError.gameObject.SetActive(true);
				}
			}
		});
	}

	//Extra Game Info Panel
	void ButtonViewP1_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		// Each player button opens the profile at its own index, guarded against a shorter list.
		if(_players != null && _players.Count > 0)
			BaseMenuController<MainMenuController>.Instance.ShowPlayerProfile(_players[0].playerId, _players[0].playerName, null);
	}

	void ButtonViewP2_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		if(_players != null && _players.Count > 1)
			BaseMenuController<MainMenuController>.Instance.ShowPlayerProfile(_players[1].playerId, _players[1].playerName, null);
	}

	void ButtonViewP3_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		if(_players != null && _players.Count > 2)
			BaseMenuController<MainMenuController>.Instance.ShowPlayerProfile(_players[2].playerId, _players[2].playerName, null);
	}

	void ButtonViewP4_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		if(_players != null && _players.Count > 3)
			BaseMenuController<MainMenuController>.Instance.ShowPlayerProfile(_players[3].playerId, _players[3].playerName, null);
	}
	//Extra Game Info Panel
}
