using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x02001384 RID: 4996
public class InGameMenuController : BaseMenuController<InGameMenuController>
{
	// Token: 0x1400015A RID: 346
	// (add) Token: 0x06008162 RID: 33122 RVA: 0x00084B04 File Offset: 0x00082D04
	// (remove) Token: 0x06008163 RID: 33123 RVA: 0x00084B3C File Offset: 0x00082D3C
	public event Action OnFadeCompleted;

	// Token: 0x06008164 RID: 33124 RVA: 0x00084B74 File Offset: 0x00082D74
	protected override void Awake()
	{
		base.Awake();
		this.uiGameplay.gameObject.SetActive(true);
		this.winScreen.gameObject.SetActive(false);
	}

	// Token: 0x06008165 RID: 33125 RVA: 0x000447A6 File Offset: 0x000429A6
	public void ShowTutorialMessageDialog(string message, bool showOkButton, Action callback = null, string buttonsOnlyText = "")
	{
		this.tutorialFullscreenDialog.Setup(message, showOkButton, callback, false);
		this.OpenDialogWindow(this.tutorialFullscreenDialog);
		this.tutorialFullscreenDialog.ShowButtonsLabel(buttonsOnlyText);
	}

	// Token: 0x06008166 RID: 33126 RVA: 0x00084B98 File Offset: 0x00082D98
	private void Update()
	{
		// Menu input is handled only while a gameplay controller exists.
		if (!GameplayController.Instance)
		{
			return;
		}
		if (this.matchmakingBar)
		{
			this.matchmakingBar.SetActive(Singleton<Matchmaking>.Instance.IsMatchmaking);
		}
		if (this._openedPages.Count == 0 && this._openedDialogs.Count == 0)
		{
			return;
		}
		BaseMenuView activeView = base.GetActiveView();
		if (!activeView)
		{
			return;
		}
		// During replay playback only the main player's input is read; otherwise input is read for
		// every character that has a player-driven input.
		if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
		{
			if (this.ReadInput(activeView, Singleton<MenuSelections>.Instance.MainPlayerSetupIndex))
			{
				return;
			}
		}
		else
		{
			for (int i = 0, count = GameplayController.Instance.CharacterControllers.Count; i < count; i++)
			{
				// Reading input can end the match and destroy the controller, so it is checked
				// again on each pass, along with the count.
				if (!GameplayController.Instance)
				{
					return;
				}
				if (i < GameplayController.Instance.CharacterControllers.Count)
				{
					BrawlerCharacterController brawlerCharacterController = GameplayController.Instance.CharacterControllers[i];
					PlayerInput playerInput = (!brawlerCharacterController) ? null : (brawlerCharacterController.Input as PlayerInput);
					if (playerInput)
					{
						int playerIndex = (int)playerInput.Player.index;
						if (this.ReadInput(activeView, playerIndex))
						{
							return;
						}
					}
				}
			}
		}
		// The view only updates when no input handler has already moved to a different view.
		activeView.UpdateMenuView();
	}

	// Token: 0x06008167 RID: 33127 RVA: 0x00084CB8 File Offset: 0x00082EB8
	private bool ReadInput(BaseMenuView activeView, int playerIndex)
	{
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
		// Only the main player can drive views that do not allow selections from several players.
		if (activeView.allowMultiplePlayerSelections || playerIndex == BaseMenuView.mainPlayerIndex)
		{
			if (activeView.goBackSeconds > 0f)
			{
				// Hold-to-go-back continues only for the same player who started it and only while
				// Back is held; letting go resets the timer and progress.
				if (activeView.autoHide && this.playerGoingBack >= 0 && this.playerGoingBack == playerIndex)
				{
					if (playerSetup.RewiredPlayer.GetButton("Back"))
					{
						this.goBackTimer += Time.unscaledDeltaTime;
						if (this.goBackTimer >= activeView.goBackSeconds)
						{
							// The going-back player is cleared before PreviousView so the next
							// view starts without a hold in progress.
							this.playerGoingBack = -1;
							activeView.OnGoingBack();
							base.PreviousView();
							return true;
						}
						if (activeView.progressGoBack)
						{
							activeView.progressGoBack.value = this.goBackTimer / activeView.goBackSeconds;
						}
					}
					else
					{
						this.goBackTimer = 0f;
						this.playerGoingBack = -1;
						if (activeView.progressGoBack)
						{
							activeView.progressGoBack.value = this.goBackTimer / activeView.goBackSeconds;
						}
						activeView.DeactivateGoingBack();
					}
				}
				// Only the main player can start a hold, and only when no hold is already running;
				// the first frame counts toward the time.
				if (activeView.autoHide && playerIndex == BaseMenuView.mainPlayerIndex && this.playerGoingBack < 0 && playerSetup.RewiredPlayer.GetButtonDown("Back"))
				{
					this.playerGoingBack = playerIndex;
					this.goBackTimer = Time.unscaledDeltaTime;
					activeView.ActivateGoingBack();
					if (activeView.progressGoBack)
					{
						activeView.progressGoBack.value = this.goBackTimer / activeView.goBackSeconds;
					}
				}
			}
			for (int i = 0; i < PlayerInput.menuInputButtons.Length; i++)
			{
				MenuInputButton button = PlayerInput.menuInputButtons[i];
				string name = PlayerInput.strMenuInputButtons[i];
				if (playerSetup.RewiredPlayer.GetButtonDown(name))
				{
					if (activeView.uiInputTips)
					{
						// Pressing any menu button switches the shown tips to that player's
						// controller type.
						activeView.uiInputTips.RefreshTipsControllerTypes(playerSetup.RewiredControllerType);
					}
					base.UpdateUITipButtons(playerSetup.RewiredControllerType);
					base.HandleButtonPress(activeView, playerIndex, button, false);
				}
				else if (playerSetup.RewiredPlayer.GetButtonUp(name))
				{
					activeView.HandleButtonRelease(playerIndex, button);
				}
				// Held buttons are handled every frame, including the frame of the press.
				if (playerSetup.RewiredPlayer.GetButton(name))
				{
					base.HandleButton(activeView, playerIndex, button);
				}
			}
		}
		return false;
	}

	// Token: 0x06008168 RID: 33128 RVA: 0x000447CD File Offset: 0x000429CD
	protected override void OnDestroy()
	{
		// The flag is set before the base teardown so other code can tell the controller is going
		// away.
		IsDestroying = true;
		base.OnDestroy();
	}

	// Token: 0x06008169 RID: 33129 RVA: 0x000447DB File Offset: 0x000429DB
	public void ShowPositionMismatchDialog()
	{
		// The game is paused before the dialog so play does not continue while characters are out
		// of sync.
		GameplayController.Instance.PauseGame(true, true);
		GameModeHandler.ActiveMenuController.ShowMessageDialog(Localization.Get("CHARACTERS_OUT_OF_SYNC", true), true, new Action(this.OnReturnToMainMenu));
	}

	// Token: 0x0600816A RID: 33130 RVA: 0x0004480C File Offset: 0x00042A0C
	private void OnReturnToMainMenu()
	{
		EntryPoint.Instance.LoadMainMenu(true, null, false);
	}

	// Token: 0x0600816B RID: 33131 RVA: 0x00044819 File Offset: 0x00042A19
	private void OnSendReplayToDevs(ConfirmModalDialog obj)
	{
		NordevexTools.OpenWinExplorerAtFile(GameplayController.Instance.MatchReplay.FilePath);
		EntryPoint.Instance.LoadMainMenu(true, null, false);
	}

	// Token: 0x0600816C RID: 33132 RVA: 0x00044841 File Offset: 0x00042A41
	public void ToggleLoadingIndicator(bool show)
	{
		this.loadingIndicator.SetActive(show);
	}

	// Token: 0x0600816D RID: 33133 RVA: 0x00084E28 File Offset: 0x00083028
	public void FadeCamera(float opacity, float time)
	{
		// Fades start from the current alpha, so a fade that is cut off continues smoothly from
		// where it stopped.
		float startValue = this.cameraFadePanel.alpha;
		this.cameraFadePanel.gameObject.SetActive(true);
		if (this.fadeCR != null)
		{
			// Only one fade runs at a time; starting a new one replaces the old one and it never
			// raises OnFadeCompleted.
			base.StopCoroutine(this.fadeCR);
		}
		this.fadeCR = base.StartCoroutine(this.FadeCR(startValue, opacity, time));
	}

	// Token: 0x0600816E RID: 33134 RVA: 0x0004484F File Offset: 0x00042A4F
	private IEnumerator FadeCR(float startValue, float endValue, float time)
	{
		float startTime = time;
		while (time >= 0f)
		{
			// Time counts down, so lerping from end to start with time / startTime goes from
			// startValue to endValue.
			this.cameraFadePanel.alpha = Mathf.Lerp(endValue, startValue, time / startTime);
			yield return null;
			time -= Time.unscaledDeltaTime;
		}
		this.cameraFadePanel.alpha = endValue;
		// A fully transparent panel is turned off so it does not stay active.
		if (endValue == 0f)
		{
			this.cameraFadePanel.gameObject.SetActive(false);
		}
		this.fadeCR = null;
		EventHandlerExtensions.InvokeSafe(this.OnFadeCompleted);
		yield break;
	}

	// Token: 0x0600816F RID: 33135 RVA: 0x0004486C File Offset: 0x00042A6C
	public void SetCameraFadeValue(float opacity)
	{
		this.cameraFadePanel.gameObject.SetActive(true);
		this.cameraFadePanel.alpha = opacity;
		if (opacity == 0f)
		{
			this.cameraFadePanel.gameObject.SetActive(false);
		}
	}

	// Token: 0x06008170 RID: 33136 RVA: 0x00084E7C File Offset: 0x0008307C
	public void ShowKillInfoUI(BrawlerCharacter killerCharacter, BrawlerCharacter loserCharacter)
	{
		UIKillInfo uikillInfo = null;
		int num = 0;
		float num2 = -1000f;
		int num3 = 0;
		// Takes an inactive entry if there is one; otherwise it reuses the active entry with the
		// highest local y.
		for (int i = 0; i < this.killinfoUI.Count; i++)
		{
			if (!this.killinfoUI[i].gameObject.activeInHierarchy)
			{
				uikillInfo = this.killinfoUI[i];
			}
			else
			{
				num++;
				if (this.killinfoUI[i].transform.localPosition.y > num2)
				{
					num2 = this.killinfoUI[i].transform.localPosition.y;
					num3 = i;
				}
			}
		}
		if (uikillInfo == null)
		{
			uikillInfo = this.killinfoUI[num3];
			num++;
		}
		if (uikillInfo != null)
		{
			// The killer can be missing, for example when a character falls out on their own, and
			// then null is passed; the loser must be present.
			uikillInfo.Show((!killerCharacter) ? null : killerCharacter.Player, loserCharacter.Player);
			// Example: with a cell height of 40 and two visible entries, the new entry is placed
			// at y = -80.
			uikillInfo.transform.localPosition = new Vector3(uikillInfo.transform.localPosition.x, this.killInfoGrid.cellHeight * (float)num * -1f, uikillInfo.transform.localPosition.z);
		}
		this.killInfoGrid.Reposition();
	}

	// Token: 0x06008171 RID: 33137 RVA: 0x00084FAC File Offset: 0x000831AC
	public void HideKillInfoUI()
	{
		for (int i = 0; i < this.killinfoUI.Count; i++)
		{
			this.killinfoUI[i].gameObject.SetActive(false);
		}
	}

	// Token: 0x04006C45 RID: 27717
	[Header("Views")]
	public PauseMenuView pauseMenuView;

	// Token: 0x04006C46 RID: 27718
	public GameplayDialogueManager characterDialoguesManager;

	// Token: 0x04006C47 RID: 27719
	public ReplayMenuView replayMenuView;

	// Token: 0x04006C48 RID: 27720
	[Space]
	public ModalDialogCustomContollerFonts tutorialFullscreenDialog;

	// Token: 0x04006C49 RID: 27721
	public GameObject rankedMatchNotScored;

	// Token: 0x04006C4A RID: 27722
	public GameObject matchmakingBar;

	// Token: 0x04006C4C RID: 27724
	public UIWinScreenManager winScreen;

	// Token: 0x04006C4D RID: 27725
	public UIGameplayManager uiGameplay;

	// Token: 0x04006C4E RID: 27726
	public UIPanel cameraFadePanel;

	// Token: 0x04006C4F RID: 27727
	public GameObject loadingIndicator;

	// Token: 0x04006C50 RID: 27728
	private Coroutine fadeCR;

	// Token: 0x04006C51 RID: 27729
	public List<UIKillInfo> killinfoUI;

	// Token: 0x04006C52 RID: 27730
	public UIGrid killInfoGrid;
}
