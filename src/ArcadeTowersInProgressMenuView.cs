/*
 * Shows the tower of an arcade run already in progress and plays the step to the next match before
 * that match starts. Show copies the saved run's character, colour and gear from ProgressionData
 * into player 0's setup. It then builds the tower from the remaining match data and places it at
 * the last cleared match. A coroutine marks the defeated opponents, slides the tower to the
 * current match, shows the versus label and calls ArcadeModeManager.StartNewMatch. The
 * canGetPlayerButtonInputs flag is shared by the coroutine and HandleButtonPress, so input is
 * ignored while the sequence runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ArcadeTowersInProgressMenuView : MainMenuBaseView
{
	public UILabel labelTowerDifficultyName;

	public ArcadeTower tower;

	public Transform towerMover;

	public Color colorEasy;

	public Color colorMedium;

	public Color colorHard;

	public float timeToSlideToNextMatch;

	public GameObject labelVS;

	private CharacterID playerCharacterID;

	private int playerCharacterSkinInfoIndex;

	/// <summary>
	/// Cleared while the intro coroutine runs, so Back cannot leave the view mid-animation, and set
	/// again once the match has been started.
	/// </summary>
	private bool canGetPlayerButtonInputs = true;

	/// <summary>
	/// Sets the difficulty label's text and colour for the given tower; any value other than EASY
	/// or MEDIUM is shown as the hard tower.
	/// </summary>
	private void UpdateLabel(ArcadeModeManager.Tower tower)
	{
		switch (tower)
		{
		case ArcadeModeManager.Tower.EASY:
			labelTowerDifficultyName.text = Localization.Get("TOWER_EASY");
			labelTowerDifficultyName.color = colorEasy;
			break;
		case ArcadeModeManager.Tower.MEDIUM:
			labelTowerDifficultyName.text = Localization.Get("TOWER_MEDIUM");
			labelTowerDifficultyName.color = colorMedium;
			break;
		case ArcadeModeManager.Tower.HARD:
		default:
			labelTowerDifficultyName.text = Localization.Get("TOWER_HARD");
			labelTowerDifficultyName.color = colorHard;
			break;
		}
	}

	public override void Show(bool fromHistory)
	{
		// Reset on every Show, but the coroutine started below clears it again before Show
		// returns, because a coroutine runs synchronously up to its first yield.
		canGetPlayerButtonInputs = true;
		base.gameObject.SetActive(value: true);
		base.Show(fromHistory);
		int arcadeModeCurrentMatchIndex = ProgressionData.ArcadeModeCurrentMatchIndex;
		// Hidden until the slide to the current match finishes.
		labelVS.gameObject.SetActive(value: false);
		List<ArcadeModeManager.ArcadeModeMatch> arcadeTowerInProgressData = ArcadeModeManager.GetArcadeTowerInProgressData();
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
		playerSetup.CharacterId = ProgressionData.ArcadeModePlayerCharacterID.ToString();
		playerSetup.ColorIndex = ProgressionData.ArcadeModePlayerCharacterColorIndex;
		playerSetup.GearId = ProgressionData.ArcadeModePlayerCharacterGearId;
		playerCharacterID = ProgressionData.ArcadeModePlayerCharacterID;
		playerCharacterSkinInfoIndex = ProgressionData.ArcadeModePlayerCharacterColorIndex;
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(playerCharacterID);
		CharacterColorInfo characterColorInfo = heroInfoByID.colorVariations[playerCharacterSkinInfoIndex];
		UpdateLabel(ArcadeModeManager.CurrentTower);
		// Index of the last cleared match passed to the tower; the first match (index 0) gives -1,
		// meaning none cleared, and index 3 gives 2.
		int previousPosition = Mathf.Clamp(arcadeModeCurrentMatchIndex - 1, -1, 20);
		tower.Init(arcadeTowerInProgressData.ToArray(), characterColorInfo.HUDTexture, previousPosition, ArcadeModeManager.CurrentTower);
		// Same previous match, but clamped at 0 for positioning, so the first match starts and
		// ends the slide at the same height.
		int previousMatchIndex = Mathf.Clamp(arcadeModeCurrentMatchIndex - 1, 0, 200);
		// Puts the tower at the previous match right away, so the slide below starts from where
		// the player left off.
		towerMover.transform.localPosition = new Vector3(towerMover.transform.localPosition.x, VerticalPositionTower(previousMatchIndex), towerMover.transform.localPosition.z);
		StartCoroutine(StartGameAfterAnimationCR(VerticalPositionTower(previousMatchIndex), VerticalPositionTower(arcadeModeCurrentMatchIndex)));
	}

	/// <summary>
	/// Converts a match index into a local Y offset that scrolls the tower one grid cell per match;
	/// with a cellHeight of 100, index 3 gives -300. The cast truncates toward zero.
	/// </summary>
	private int VerticalPositionTower(int matchIndex)
	{
		return (int)(-1F * (float)matchIndex * tower.gridAllMatches.cellHeight);
	}

	public override void Hide(bool isInHistory)
	{
		// The intro coroutine may not have reached its own EndPollingForPlayer call, so joystick
		// polling for the main player is stopped here as well.
		base.Hide(isInHistory);
		Rewired.Player rewiredPlayer = Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer;
		Singleton<JoystickMapper>.Instance.EndPollingForPlayer(rewiredPlayer);
		base.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Runs the intro: a one-second pause, the defeated-opponents sound and tower update, another
	/// second, the slide, the versus label and sound, 1.5 seconds more, then the match starts. The
	/// main player's device is polled for the whole sequence.
	/// </summary>
	private IEnumerator StartGameAfterAnimationCR(int previousYposition, int currentYposition)
	{
		Rewired.Player mainPlayer = Singleton<MenuSelections>.Instance.MainPlayerSetup.RewiredPlayer;
		Singleton<JoystickMapper>.Instance.SetLastUsedDeviceOnEnterCharacterSelect(mainPlayer.id);
		Singleton<JoystickMapper>.Instance.BeginPollingForPlayer(mainPlayer);
		float timer = timeToSlideToNextMatch;
		canGetPlayerButtonInputs = false;
		yield return new WaitForSeconds(1f);
		Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.arcade_OpponentsDefeatedSound);
		tower.UpdateToDeadOpponents(ProgressionData.ArcadeModeCurrentMatchIndex);
		yield return new WaitForSeconds(1f);
		// The fraction 1 - timer / timeToSlideToNextMatch rises from 0 to 1 as the timer counts
		// down by frame time. If timeToSlideToNextMatch is 0 the loop is skipped and only the
		// final snap applies.
		while (timer > 0f)
		{
			towerMover.transform.localPosition = new Vector3(towerMover.transform.localPosition.x, Mathf.Lerp(previousYposition, currentYposition, 1f - timer / timeToSlideToNextMatch), towerMover.transform.localPosition.z);
			timer -= Time.deltaTime;
			yield return null;
		}
		// The last frame can end with the fraction short of 1, so the position is snapped exactly
		// to the current match.
		towerMover.transform.localPosition = new Vector3(towerMover.transform.localPosition.x, currentYposition, towerMover.transform.localPosition.z);
		labelVS.gameObject.SetActive(value: true);
		Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.arcade_ShowOpponentsSound);
		yield return new WaitForSeconds(1.5f);
		Singleton<JoystickMapper>.Instance.EndPollingForPlayer(mainPlayer);
		ArcadeModeManager.StartNewMatch();
		canGetPlayerButtonInputs = true;
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		// While the flag is false every button is dropped, not just Back.
		if (canGetPlayerButtonInputs)
		{
			if (btn == MenuInputButton.Back)
			{
				// Back goes to the previous view and is still passed on to the base handler.
				BaseMenuController<MainMenuController>.Instance.PreviousView();
			}
			base.HandleButtonPress(playerIndex, btn);
		}
	}

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}
}
