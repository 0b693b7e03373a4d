/*
 * Arcade tower selection screen: the player picks an easy, medium or hard tower for the character
 * chosen in player 0's setup. Show generates all three towers for that character, initialises the
 * tower visuals, and looks up the unclaimed achievement rewards for each tower. Selecting a button
 * updates the difficulty label and reward panel. Clicking a button plays that tower's zoom
 * animation and starts arcade mode on it. It then hides the buttons and runs a coroutine that
 * waits for the animation and the accept-match dialog before starting the first match. Show and
 * Hide add and remove the button event handlers as a pair; both need at least three entries in
 * towersButtons, and the tower code needs three in towers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArcadeTowersMenuView : MainMenuBaseView
{
	public UIArcadeTowerRewards towerRewards;

	public UITable tableTopRewards;

	public UILabel labelTowerDifficultyName;

	public ArcadeTower[] towers;

	public UISelectableWidget[] towersButtons;

	public Animation animationTowersZoom;

	public SmoothFollowPosition cameraSmoothFollow;

	public Transform cameraPositionTowers;

	public Transform cameraPositionCharacterSelect;

	private const string AnimationZoomTower = "ArcadeTowers_ZoomIn_T";

	private CharacterID playerCharacterID;

	private int playerCharacterGearId;

	private int playerCharacterSkinInfoIndex;

	/// <summary>
	/// Rewards still to be earned on each tower, or null when the panel should be hidden for that
	/// tower; filled by CheckForTowerRewards on every Show.
	/// </summary>
	private List<RewardItem> rewardsPerTowerEasy;

	private List<RewardItem> rewardsPerTowerMedium;

	private List<RewardItem> rewardsPerTowerHard;

	/// <summary>
	/// Cleared once a tower is clicked, so Back cannot leave during the zoom and match start.
	/// </summary>
	private bool canGetPlayerButtonInputs = true;

	public override void Show(bool fromHistory)
	{
		// The camera follows this anchor while the towers are shown; Hide points it back at the
		// character select anchor.
		cameraSmoothFollow.target = cameraPositionTowers;
		// Buttons are hidden by PrepareToStartMatch after a click, so they are turned back on each
		// time the screen is shown.
		for (int i = 0; i < towersButtons.Length; i++)
		{
			towersButtons[i].gameObject.SetActive(value: true);
		}
		canGetPlayerButtonInputs = true;
		base.gameObject.SetActive(value: true);
		uiInputTips.gameObject.SetActive(value: true);
		// Index 0, 1 and 2 are bound to the easy, medium and hard handlers; Hide removes the same
		// handlers, so Show and Hide must stay paired to avoid double subscriptions.
		towersButtons[0].OnSelectionChanged += ButtonTower_Easy_OnSelectionChanged;
		towersButtons[1].OnSelectionChanged += ButtonTower_Medium_OnSelectionChanged;
		towersButtons[2].OnSelectionChanged += ButtonTower_Hard_OnSelectionChanged;
		towersButtons[0].OnButtonClick += ButtonTower_Easy_OnButtonClick;
		towersButtons[1].OnButtonClick += ButtonTower_Medium_OnButtonClick;
		towersButtons[2].OnButtonClick += ButtonTower_Hard_OnButtonClick;
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
		// The character comes from player 0's setup as a string id and is converted to a
		// CharacterID for tower generation and reward lookup.
		HeroInfo heroInfoByStringID = HeroInfo.GetHeroInfoByStringID(playerSetup.CharacterId);
		playerCharacterGearId = playerSetup.GearId;
		playerCharacterID = heroInfoByStringID.characterID;
		playerCharacterSkinInfoIndex = playerSetup.ColorIndex;
		HeroInfo heroInfoByID = HeroInfo.GetHeroInfoByID(playerCharacterID);
		CharacterColorInfo characterColorInfo = heroInfoByID.colorVariations[playerCharacterSkinInfoIndex];
		// Towers are generated before TowersMatches is read below, so this call must come first.
		ArcadeModeManager.GenerateAllTowers(playerCharacterID);
		towers[0].Init(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.EASY].ToArray(), characterColorInfo.HUDTexture, 0, ArcadeModeManager.Tower.EASY);
		towers[1].Init(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.MEDIUM].ToArray(), characterColorInfo.HUDTexture, 0, ArcadeModeManager.Tower.EASY);
		towers[2].Init(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.HARD].ToArray(), characterColorInfo.HUDTexture, 0, ArcadeModeManager.Tower.EASY);
		CheckForTowerRewards(playerCharacterID);
		base.Show(fromHistory);
		// Selecting the easy button fires its selection handler, which fills the label and reward
		// panel for the initial view.
		BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(mainPlayerIndex, towersButtons[0], true);
	}

	private void CheckForTowerRewards(CharacterID playerIDbase)
	{
		rewardsPerTowerEasy = RewardsPerTower(playerIDbase, ArcadeModeManager.Tower.EASY);
		rewardsPerTowerMedium = RewardsPerTower(playerIDbase, ArcadeModeManager.Tower.MEDIUM);
		rewardsPerTowerHard = RewardsPerTower(playerIDbase, ArcadeModeManager.Tower.HARD);
	}

	/// <summary>
	/// Builds the achievement id from the tower and character enum names, for example
	/// "ARCADE_EASY_" followed by the character name. Returns the achievement's rewards only if it
	/// exists and is not yet completed for the main player. A missing or completed achievement
	/// returns null, which hides the reward panel for that tower.
	/// </summary>
	private List<RewardItem> RewardsPerTower(CharacterID playerIDbase, ArcadeModeManager.Tower tower)
	{
		string achievementID = "ARCADE_" + tower.ToString() + "_" + playerIDbase.ToString();
		AchievementBase achievement = AchievementsList.GetAchievement(achievementID);
		if (achievement != null && !achievement.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
		{
			return achievement.rewards;
		}
		return null;
	}

	public override void Hide(bool isInHistory)
	{
		towersButtons[0].OnSelectionChanged -= ButtonTower_Easy_OnSelectionChanged;
		towersButtons[1].OnSelectionChanged -= ButtonTower_Medium_OnSelectionChanged;
		towersButtons[2].OnSelectionChanged -= ButtonTower_Hard_OnSelectionChanged;
		towersButtons[0].OnButtonClick -= ButtonTower_Easy_OnButtonClick;
		towersButtons[1].OnButtonClick -= ButtonTower_Medium_OnButtonClick;
		towersButtons[2].OnButtonClick -= ButtonTower_Hard_OnButtonClick;
		base.Hide(isInHistory);
		base.gameObject.SetActive(value: false);
		// Returning from this screen goes back toward character select, so the camera and player
		// 0's lobby status are reset for that screen.
		cameraSmoothFollow.target = cameraPositionCharacterSelect;
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
		if (playerSetup != null)
		{
			playerSetup.ResetUsingJoystick();
			playerSetup.LobbyStatus = PlayerLobbyStatus.SelectingCharacter;
			playerSetup.readyToCancelSelection = false;
		}
	}

	/// <summary>
	/// Waits in real time, unaffected by Time.timeScale, then plays the descend sound.
	/// </summary>
	private IEnumerator PlaySoundAfterTimeCR(float time)
	{
		yield return new WaitForSecondsRealtime(time);
		PlaySoundDescend();
	}

	/// <summary>
	/// Match start sequence after a tower click: the descend sound is scheduled three seconds in,
	/// and the wait uses the length of the first tower's zoom clip whichever tower was picked. It
	/// then waits frame by frame while the accept-match dialog is open, plus one more second,
	/// before starting the match.
	/// </summary>
	private IEnumerator StartGameAfterAnimationCR()
	{
		canGetPlayerButtonInputs = false;
		StartCoroutine(PlaySoundAfterTimeCR(3f));
		yield return new WaitForSecondsRealtime(animationTowersZoom["ArcadeTowers_ZoomIn_T1"].length);
		Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.arcade_ShowOpponentsSound);
		while (BaseMenuController<MainMenuController>.Instance.acceptMatchDialog.gameObject.activeSelf)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		ArcadeModeManager.StartNewMatch();
		canGetPlayerButtonInputs = true;
	}

	public void PlaySoundDescend()
	{
		Singleton<AudioManager>.Instance.PlaySound(EntryPoint.GLOBAL_CONFIG.uiOptions.arcade_TowerDescendSound);
	}

	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		if (canGetPlayerButtonInputs)
		{
			// Back goes to the previous view and is still passed on to the base handler.
			if (btn == MenuInputButton.Back)
			{
				BaseMenuController<MainMenuController>.Instance.PreviousView();
			}
			base.HandleButtonPress(playerIndex, btn);
		}
	}

	/// <summary>
	/// Each tower's click handler plays its own zoom clip (T1, T2, T3) and starts arcade mode with
	/// that tower before the shared PrepareToStartMatch.
	/// </summary>
	private void ButtonTower_Easy_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		animationTowersZoom.Play("ArcadeTowers_ZoomIn_T1");
		ArcadeModeManager.StartNewArcadeMode(playerCharacterID, playerCharacterSkinInfoIndex, playerCharacterGearId, ArcadeModeManager.Tower.EASY);
		PrepareToStartMatch();
	}

	private void ButtonTower_Easy_OnSelectionChanged(UISelectableWidget arg1, OnPlayerSelectArgs arg2)
	{
		labelTowerDifficultyName.text = Localization.Get("TOWER_EASY");
		labelTowerDifficultyName.color = towers[0].colorLabel;
		if (rewardsPerTowerEasy != null)
		{
			towerRewards.gameObject.SetActive(value: true);
			towerRewards.Refresh(rewardsPerTowerEasy);
		}
		else
		{
			towerRewards.gameObject.SetActive(value: false);
		}
		// Showing or hiding the reward panel changes the table's contents, so it is laid out again
		// straight away.
		tableTopRewards.repositionNow = true;
		tableTopRewards.Reposition();
	}

	private void ButtonTower_Medium_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		animationTowersZoom.Play("ArcadeTowers_ZoomIn_T2");
		ArcadeModeManager.StartNewArcadeMode(playerCharacterID, playerCharacterSkinInfoIndex, playerCharacterGearId, ArcadeModeManager.Tower.MEDIUM);
		PrepareToStartMatch();
	}

	private void ButtonTower_Medium_OnSelectionChanged(UISelectableWidget arg1, OnPlayerSelectArgs arg2)
	{
		labelTowerDifficultyName.text = Localization.Get("TOWER_MEDIUM");
		labelTowerDifficultyName.color = towers[1].colorLabel;
		if (rewardsPerTowerMedium != null)
		{
			towerRewards.gameObject.SetActive(value: true);
			towerRewards.Refresh(rewardsPerTowerMedium);
		}
		else
		{
			towerRewards.gameObject.SetActive(value: false);
		}
		tableTopRewards.repositionNow = true;
		tableTopRewards.Reposition();
	}

	private void ButtonTower_Hard_OnButtonClick(UISelectableWidget arg1, int arg2)
	{
		animationTowersZoom.Play("ArcadeTowers_ZoomIn_T3");
		ArcadeModeManager.StartNewArcadeMode(playerCharacterID, playerCharacterSkinInfoIndex, playerCharacterGearId, ArcadeModeManager.Tower.HARD);
		PrepareToStartMatch();
	}

	private void ButtonTower_Hard_OnSelectionChanged(UISelectableWidget arg1, OnPlayerSelectArgs arg2)
	{
		labelTowerDifficultyName.text = Localization.Get("TOWER_HARD");
		labelTowerDifficultyName.color = towers[2].colorLabel;
		if (rewardsPerTowerHard != null)
		{
			towerRewards.gameObject.SetActive(value: true);
			towerRewards.Refresh(rewardsPerTowerHard);
		}
		else
		{
			towerRewards.gameObject.SetActive(value: false);
		}
		tableTopRewards.repositionNow = true;
		tableTopRewards.Reposition();
	}

	/// <summary>
	/// Hides the input tips and every tower button so nothing more can be clicked, then starts the
	/// match start coroutine.
	/// </summary>
	private void PrepareToStartMatch()
	{
		uiInputTips.gameObject.SetActive(value: false);
		for (int i = 0; i < towersButtons.Length; i++)
		{
			towersButtons[i].gameObject.SetActive(value: false);
		}
		StartCoroutine(StartGameAfterAnimationCR());
	}

	public override bool IsVisible()
	{
		return base.gameObject.activeSelf;
	}
}
