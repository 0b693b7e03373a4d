/*
 * Shows the "match found" prompt, counts down the time left to accept, and reports connection
 * quality while the player decides. Show resets the per-match flags, starts a ping-polling
 * coroutine, subscribes to matchmaking lobby events and the accept button, and pauses running
 * gameplay. It also enables the accept button after a short delay. Accepting calls
 * Matchmaking.AcceptMatch and switches to a waiting message. An invalid lobby leads either to a
 * three-second "declined" countdown that restarts matchmaking, or to leaving the view.
 * StartMultiplayer connects to the host and watches for a disconnect. Hide removes every
 * subscription and lifts only a pause this dialog made.
 */
using System.Collections;
using Brawlout.Multiplayer;
using UnityEngine;

public class AcceptMatchDialog : BaseMenuView
{
	public override void Show(bool fromHistory)
	{
		// The dialog object is reused for every match found, so flags left over from the last
		// match are cleared before anything reads them.
		this._accepted = false;
		this._wePausedGameplay = false;
		base.gameObject.SetActive(true);
		// The handle is kept so StopTestConnectionQuality can stop polling early. Otherwise the
		// coroutine ends by itself once the dialog is hidden.
		this._testConnectionCoroutine = base.StartCoroutine(this.TestConnectionQuality());
		this.labelMessage.gameObject.SetActive(false);
		this.labelError.gameObject.SetActive(false);
		if (this.inputTips)
		{
			this.inputTips.SetActive(true);
		}
		if (Singleton<Matchmaking>.Instance.GameType == MultiplayerGameType.RankedMatch)
		{
			this.labelGameType.text = Localization.Get("RANKED_MATCH", true);
		}
		else
		{
			this.labelGameType.text = Localization.Get("QUICK_MATCH", true);
		}
		// autoHide is turned back on for each new match; OnAcceptMatch and StartMultiplayer switch
		// it off again.
		this.autoHide = true;
		this._isStartingMultiplayer = false;
		// Accept input stays ignored until SelectButtonDelayed sets this flag, 1.4 seconds of real
		// time after Show.
		this._canAcceptMatch = false;
		base.Show(fromHistory);
		if (!this.noSound)
		{
			Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.matchFound, null, 0f);
		}
		// These three subscriptions are undone in Hide, so every Show must be followed by a Hide
		// before the next Show, or each handler would run twice.
		Singleton<Matchmaking>.Instance.OnLobbyAccepted += this.Matchmaking_OnLobbyAccepted;
		Singleton<Matchmaking>.Instance.OnLobbyInvalid += this.Matchmaking_OnLobbyInvalid;
		this.buttonAccept.OnButtonClick += this.ButtonAccept_OnButtonClick;
		// Gameplay is paused only if it exists and is not already paused. The flag records that,
		// so Hide resumes only a pause this dialog caused.
		if (GameplayController.Instance && !GameplayController.Instance.Paused)
		{
			this._wePausedGameplay = true;
			GameplayController.Instance.PauseGame(true, false);
		}
		base.StartCoroutine(this.SelectButtonDelayed());
	}

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}

	public override void Hide(bool isInHistory)
	{
		// Stopping a running countdown keeps it from calling PreviousView or restarting
		// matchmaking after the dialog has closed.
		if (this._connectionLostCoroutine != null)
		{
			base.StopCoroutine(this._connectionLostCoroutine);
		}
		if (this._otherPlayerDeclinedCoroutine != null)
		{
			base.StopCoroutine(this._otherPlayerDeclinedCoroutine);
		}
		// The singletons are tested with Unity's object bool conversion before unsubscribing, so
		// Hide still completes when they no longer exist.
		if (Singleton<Matchmaking>.Instance)
		{
			Singleton<Matchmaking>.Instance.OnLobbyAccepted -= this.Matchmaking_OnLobbyAccepted;
			Singleton<Matchmaking>.Instance.OnLobbyInvalid -= this.Matchmaking_OnLobbyInvalid;
		}
		this.buttonAccept.OnButtonClick -= this.ButtonAccept_OnButtonClick;
		if (Singleton<NORDEVEXMultiplayer>.Instance)
		{
			// This handler is added only in StartMultiplayer; removing a handler that was never
			// added leaves a C# event unchanged.
			Singleton<NORDEVEXMultiplayer>.Instance.OnGameStateChanged -= this.Multiplayer_OnGameStateChanged;
		}
		base.Hide(isInHistory);
		base.gameObject.SetActive(false);
		// Resumes only when Show recorded that it did the pausing, leaving a pause made by someone
		// else alone.
		if (this._wePausedGameplay && GameplayController.Instance)
		{
			GameplayController.Instance.PauseGame(false, false);
		}
	}

	public override void OnGoingBack()
	{
		base.OnGoingBack();
		// Backing out of the prompt cancels the ongoing matchmaking search.
		if (Singleton<Matchmaking>.Instance.IsMatchmaking)
		{
			Singleton<Matchmaking>.Instance.StopMatchmaking(false);
		}
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		// Confirm counts as accepting only after the delayed enable. The base handler still
		// receives the press either way.
		if (btn == MenuInputButton.Confirm && this._canAcceptMatch)
		{
			this.OnAcceptMatch();
		}
		base.HandleButtonPress(playerIndex, btn);
	}

	private void Update()
	{
		// Labels are refreshed only while visible, before the host connection starts and before
		// the lobby is accepted. The seconds are truncated by the int cast, so 7.8 seconds left
		// shows "(7)".
		if (this.IsVisible() && !this._isStartingMultiplayer && !Singleton<Matchmaking>.Instance.LobbyAccepted)
		{
			// Before accepting, the countdown is shown on the accept button. After accepting, the
			// button is hidden and the countdown moves to the waiting message.
			if (!this._accepted && this.buttonAccept.gameObject.activeSelf)
			{
				this.labelAccept.text = string.Concat(new string[]
				{
					Localization.Get("ACCEPT", true),
					" (",
					((int)Singleton<Matchmaking>.Instance.SecondsLeftToAcceptMatch).ToString(),
					")"
				});
				return;
			}
			if (this.labelMessage.gameObject.activeSelf)
			{
				this.labelMessage.text = string.Concat(new string[]
				{
					Localization.Get("WAITING_FOR_OTHER_PLAYER_TO_ACCEPT", true),
					" (",
					((int)Singleton<Matchmaking>.Instance.SecondsLeftToAcceptMatch).ToString(),
					")"
				});
			}
		}
	}

	private IEnumerator SelectButtonDelayed()
	{
		// If the accept button already holds the selection it is cleared first, so
		// SetSelectedObject below selects it anew once it is enabled.
		UISelectableWidget selectedObject = base.GetSelectedObject(BaseMenuView.mainPlayerIndex, 0);
		if (selectedObject == this.buttonAccept)
		{
			base.RemoveSelection(BaseMenuView.mainPlayerIndex, selectedObject, true);
		}
		this.buttonAccept.SetEnabled(false, true, false);
		// Realtime waits keep counting even when Time.timeScale is zero. The button stays disabled
		// for 1.2 s, sits enabled for 0.2 s, and only then is selected and accepting allowed.
		yield return new WaitForSecondsRealtime(1.2f);
		this.buttonAccept.SetEnabled(true, false, false);
		yield return new WaitForSecondsRealtime(0.2f);
		base.SetSelectedObject(BaseMenuView.mainPlayerIndex, this.buttonAccept, false);
		this._canAcceptMatch = true;
		yield break;
	}

	private IEnumerator OtherPlayerDeclined()
	{
		// Disables accepting and hides the button, then counts 3, 2, 1 in the error label, passing
		// the seconds as format argument 0. The button is made visible again for the next Show
		// before matchmaking resumes.
		this._canAcceptMatch = false;
		this.StopTestConnectionQuality();
		base.RemoveSelection(0, this.buttonAccept, true);
		this.buttonAccept.gameObject.SetActive(false);
		this.labelMessage.gameObject.SetActive(false);
		this.labelError.gameObject.SetActive(true);
		string message = Localization.Get("OTHER_PLAYER_DECLINED_THE_MATCH", true);
		int i;
		for (i = 3; i > 0; i--)
		{
			this.labelError.text = string.Format(message, i);
			yield return new WaitForSecondsRealtime(1f);
		}
		this.buttonAccept.gameObject.SetActive(true);
		this.labelError.gameObject.SetActive(false);
		GameModeHandler.ActiveMenuController.PreviousView();
		// Matchmaking is restarted if a search is still running; otherwise a new search starts
		// with the same game type.
		if (Singleton<Matchmaking>.Instance.IsMatchmaking)
		{
			Singleton<Matchmaking>.Instance.RestartMatchmaking();
		}
		else
		{
			Singleton<Matchmaking>.Instance.StartMatchmaking(Singleton<Matchmaking>.Instance.GameType, false);
		}
		yield break;
	}

	private IEnumerator ConnectionLost()
	{
		// Stops any running search, shows a 3, 2, 1 countdown, then leaves the view and starts
		// matchmaking afresh with the same game type.
		this._canAcceptMatch = false;
		if (Singleton<Matchmaking>.Instance.IsMatchmaking)
		{
			Singleton<Matchmaking>.Instance.StopMatchmaking(false);
		}
		this.StopTestConnectionQuality();
		this.labelMessage.gameObject.SetActive(false);
		this.labelError.gameObject.SetActive(true);
		int i;
		for (i = 3; i > 0; i--)
		{
			this.labelError.text = string.Format(Localization.Get("CONNECTION_LOST_RETURNING", true), i);
			yield return new WaitForSecondsRealtime(1f);
		}
		this.buttonAccept.gameObject.SetActive(true);
		this.labelError.gameObject.SetActive(false);
		GameModeHandler.ActiveMenuController.PreviousView();
		Singleton<Matchmaking>.Instance.StartMatchmaking(Singleton<Matchmaking>.Instance.GameType, false);
		yield break;
	}

	private IEnumerator TestConnectionQuality()
	{
		// The quality panel stays hidden until the first reading, half a second of real time
		// later.
		this.connectionQualityParent.SetActive(false);
		for (;;)
		{
			yield return new WaitForSecondsRealtime(0.5f);
			// Polling ends as soon as the dialog is hidden, so Hide does not need to stop this
			// coroutine.
			if (!this.IsVisible())
			{
				break;
			}
			this.SetConnectionQuality(MultiplayerSession.Instance.MaxPing);
		}
		yield break;
	}

	private void StopTestConnectionQuality()
	{
		base.StopCoroutine(this._testConnectionCoroutine);
		this.connectionQualityParent.SetActive(false);
	}

	/// <summary>
	/// Maps ping to a quality level: 0 to 99 is Great, 100 to 159 is Average, 160 and above is Bad,
	/// and a negative value is Unknown. For example, ping 120 fails the first test and passes the
	/// second, giving Average.
	/// </summary>
	private void SetConnectionQuality(int ping)
	{
		if (ping >= 0)
		{
			if (ping < 100)
			{
				this._currentConnectionQuality = AcceptMatchDialog.ConnectionQuality.Great;
			}
			else if (ping < 160)
			{
				this._currentConnectionQuality = AcceptMatchDialog.ConnectionQuality.Average;
			}
			else
			{
				this._currentConnectionQuality = AcceptMatchDialog.ConnectionQuality.Bad;
			}
		}
		else
		{
			this._currentConnectionQuality = AcceptMatchDialog.ConnectionQuality.Unknown;
		}
		this.ShowConnectionQualityUI();
	}

	private void ShowConnectionQualityUI()
	{
		// The panel is activated first, and the Unknown case below turns it off again.
		this.connectionQualityParent.SetActive(true);
		switch (this._currentConnectionQuality)
		{
		case AcceptMatchDialog.ConnectionQuality.Great:
			this.labelConnectionQuality.text = Localization.Get("CONNECTION_GREAT", true);
			this.wifiIcon.color = Color.green;
			break;
		case AcceptMatchDialog.ConnectionQuality.Average:
			this.labelConnectionQuality.text = Localization.Get("CONNECTION_AVERAGE", true);
			this.wifiIcon.color = new Color(1f, 0.84705883f, 0f);
			break;
		case AcceptMatchDialog.ConnectionQuality.Bad:
			this.labelConnectionQuality.text = Localization.Get("CONNECTION_BAD", true);
			this.wifiIcon.color = Color.red;
			break;
		default:
			this.connectionQualityParent.gameObject.SetActive(false);
			break;
		}
		// The grid is repositioned after the label text changes, so the title row lays out again
		// for the new text width.
		this.gridConnectionTitle.Reposition();
	}

	/// <summary>
	/// Switches the dialog into "connecting" mode. _isStartingMultiplayer stops Update from
	/// overwriting the connecting message with the accept countdown.
	/// </summary>
	public void StartMultiplayer()
	{
		this.autoHide = false;
		this.StopTestConnectionQuality();
		this.buttonAccept.gameObject.SetActive(false);
		this.labelError.gameObject.SetActive(false);
		this.labelMessage.gameObject.SetActive(true);
		this._isStartingMultiplayer = true;
		this.labelMessage.text = Localization.Get("CONNECTING_TO_HOST", true);
		if (this.inputTips)
		{
			this.inputTips.SetActive(false);
		}
		bool flag = false;
		// A false result from starting multiplayer goes straight to the connection-lost countdown.
		// A true result subscribes to game-state changes, but only while the dialog is still
		// visible.
		flag = Singleton<NORDEVEXMultiplayer>.Instance.StartMultiplayer(Singleton<Matchmaking>.Instance.GameType);
		if (flag && this.IsVisible())
		{
			Singleton<NORDEVEXMultiplayer>.Instance.OnGameStateChanged += this.Multiplayer_OnGameStateChanged;
		}
		if (!flag)
		{
			this._connectionLostCoroutine = base.StartCoroutine(this.ConnectionLost());
		}
	}

	private void OnAcceptMatch()
	{
		// Clicking and pressing Confirm both lead here, so this guard makes accepting happen once
		// per Show.
		if (this._accepted)
		{
			return;
		}
		this._canAcceptMatch = false;
		this._accepted = true;
		this.autoHide = false;
		Singleton<Matchmaking>.Instance.AcceptMatch();
		base.RemoveSelection(0, this.buttonAccept, true);
		this.buttonAccept.gameObject.SetActive(false);
		this.labelMessage.gameObject.SetActive(true);
		if (this.inputTips)
		{
			this.inputTips.SetActive(false);
		}
	}

	private void ButtonAccept_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		this.OnAcceptMatch();
	}

	private void Matchmaking_OnLobbyAccepted()
	{
		EntryPoint.Instance.LoadMainMenu(true, null, false);
	}

	private void Matchmaking_OnLobbyInvalid()
	{
		if (this.IsVisible())
		{
			// An invalid lobby counts as the other player declining if this player already
			// accepted or time remains. Otherwise the accept timer ran out, and the dialog just
			// leaves and stops matchmaking.
			if (this._accepted || Singleton<Matchmaking>.Instance.SecondsLeftToAcceptMatch > 0f)
			{
				this._otherPlayerDeclinedCoroutine = base.StartCoroutine(this.OtherPlayerDeclined());
				return;
			}
			GameModeHandler.ActiveMenuController.PreviousView();
			Singleton<Matchmaking>.Instance.StopMatchmaking(false);
		}
	}

	private void Multiplayer_OnGameStateChanged(MultiplayerGameState oldState, MultiplayerGameState newState)
	{
		if (!this.IsVisible())
		{
			return;
		}
		// Only a change to Disconnected matters; every other state change is ignored.
		if (MultiplayerGameState.Disconnected != newState)
		{
			return;
		}
		this._connectionLostCoroutine = base.StartCoroutine(this.ConnectionLost());
	}

	public UILabel labelGameType;

	public UISelectableWidget buttonAccept;

	public UILabel labelAccept;

	public UILabel labelError;

	public UILabel labelMessage;

	public GameObject inputTips;

	public GameObject connectionQualityParent;

	public UIWidget wifiIcon;

	public UILabel labelConnectionQuality;

	public UIGrid gridConnectionTitle;

	public bool noSound;

	private bool _accepted;

	private bool _isStartingMultiplayer;

	private bool _canAcceptMatch;

	private Coroutine _testConnectionCoroutine;

	private bool _wePausedGameplay;

	/// <summary>
	/// Starts as Unknown, so the quality panel stays hidden until a ping has been read.
	/// </summary>
	private AcceptMatchDialog.ConnectionQuality _currentConnectionQuality = AcceptMatchDialog.ConnectionQuality.Unknown;

	private Coroutine _otherPlayerDeclinedCoroutine;

	private Coroutine _connectionLostCoroutine;

	public enum ConnectionQuality
	{
		Great,
		Average,
		Bad,
		Unknown
	}
}
