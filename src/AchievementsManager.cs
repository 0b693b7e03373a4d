/*
 * Turns player statistics into progress on achievements and daily objectives. UpdateObjectives
 * reads the main player's daily online stats and passes each counter to UpdateObjectiveProgress.
 * UpdateObjectiveProgress gives it to the first uncompleted daily objective with that ID.
 * CheckMatchEndAchievements reads online and local stats after a match, sets progress on tiered
 * achievements, then runs the mastery, 1v1, variant, colour and arcade checks. The in-match event
 * checks return early while a replay exists but is not recording, so playback awards nothing. Most
 * achievement lookups go by string ID through AchievementsList and are skipped when the
 * achievement is missing or already completed.
 */
using System;
using UnityEngine;

public class AchievementsManager
{
	/// <summary>
	/// Recomputes daily objective progress from the day's online stats. It exits quietly if the
	/// objective list, the online stats or the daily block is not there yet.
	/// </summary>
	public static void UpdateObjectives()
	{
		if (ObjectivesList.dailyObjectives == null)
		{
			return;
		}
		if (Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats == null)
		{
			return;
		}
		OnlineStats daily = Singleton<MenuSelections>.Instance.MainPlayerProgress.OnlineStats.Daily;
		if (daily == null)
		{
			return;
		}
		// Per character, friendly and ranked wins are added together. For example, 2 friendly and
		// 1 ranked win give 3, which goes to all three per-character objective variants.
		// Placeholder and store-hidden characters are skipped.
		int i = 0;
		int arrayLength = StoreManager.STORE.characters.Length;
		for (; i < arrayLength; i++)
		{
			HeroInfo heroInfo = StoreManager.STORE.characters[i];
			if (!heroInfo.placeholder && !heroInfo.HiddenInStore)
			{
				int num = 0;
				if (daily.Friendly.characters != null && daily.Friendly.characters.ContainsKey(heroInfo.CharacterId))
				{
					num += daily.Friendly.characters[heroInfo.CharacterId].wins;
				}
				if (daily.Ranked.characters != null && daily.Ranked.characters.ContainsKey(heroInfo.CharacterId))
				{
					num += daily.Ranked.characters[heroInfo.CharacterId].wins;
				}
				// Keys are built as prefix plus character ID. UpdateObjectiveProgress ignores a
				// key that has no uncompleted objective in the current list, so keys for
				// characters not in today's objectives do nothing.
				if (num > 0)
				{
					UpdateObjectiveProgress("OBJ_WIN_FIGHT_WITH_X" + heroInfo.CharacterId, num);
					UpdateObjectiveProgress("OBJ_WIN_FIGHT_WITH_X2" + heroInfo.CharacterId, num);
					UpdateObjectiveProgress("OBJ_WIN_FIGHT_WITH_X3" + heroInfo.CharacterId, num);
				}
			}
		}
		// Objective IDs that differ only by a suffix get the same counter. Only those present in
		// today's daily list are affected.
		UpdateObjectiveProgress("OBJ_PLAY_5_FRIENDLY_MATCHES3", daily.Friendly.startedMatches);
		UpdateObjectiveProgress("OBJ_PLAY_5_FRIENDLY_MATCHES", daily.Friendly.startedMatches);
		UpdateObjectiveProgress("OBJ_PLAY_3_RANKED_MATCHES1", daily.Ranked.startedMatches);
		UpdateObjectiveProgress("OBJ_PLAY_3_RANKED_MATCHES", daily.Ranked.startedMatches);
		UpdateObjectiveProgress("OBJ_PLAY_3_RANKED_MATCHES5", daily.Ranked.startedMatches);
		UpdateObjectiveProgress("OBJ_OPEN_PINATA", daily.openedPinatasCount);
		UpdateObjectiveProgress("OBJ_WIN_ONE_MATCH", daily.WinsTotal);
		UpdateObjectiveProgress("OBJ_WIN_X_MATCHES3", daily.WinsTotal);
		UpdateObjectiveProgress("OBJ_WIN_X_MATCHES5", daily.WinsTotal);
		UpdateObjectiveProgress("OBJ_WIN_ONE_FRIENDLY_MATCH", daily.Friendly.wins);
		UpdateObjectiveProgress("OBJ_WIN_1_WITH_X_STOCKS2", daily.maxLives);
		UpdateObjectiveProgress("OBJ_WIN_1_WITH_X_STOCKS3", daily.maxLives);
		UpdateObjectiveProgress("OBJ_WIN_1_RANKED_MATCH", daily.Ranked.wins);
		UpdateObjectiveProgress("OBJ_WIN_3_RANKED_MATCHES", daily.Ranked.wins);
		UpdateObjectiveProgress("OBJ_WIN_3_FIGHTS_IN_A_ROW2", daily.currentWinStreak);
		UpdateObjectiveProgress("OBJ_WIN_3_FIGHTS_IN_A_ROW", daily.currentWinStreak);
		// Runs after all updates above, so objectives completed in this pass are counted. It walks
		// backward from the end and counts completed objectives until it reaches the meta
		// objective, so only entries after it are counted. For [A, META, B, C] with B and C done,
		// META gets 2. If META is absent, the count is never used.
		int num2 = 0;
		for (int num3 = ObjectivesList.dailyObjectives.Count - 1; num3 >= 0; num3--)
		{
			ObjectiveBase objectiveBase = ObjectivesList.dailyObjectives[num3];
			if (objectiveBase.ID == "OBJ_COMPLETE_3_OBJECTIVES_GET_X")
			{
				UpdateObjectiveProgress("OBJ_COMPLETE_3_OBJECTIVES_GET_X", num2);
				break;
			}
			if (objectiveBase.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
			{
				num2++;
			}
		}
	}

	/// <summary>
	/// Called after a match for one player. It returns unless that player has loaded progress and a
	/// nonzero online ID.
	/// </summary>
	public static void CheckMatchEndAchievements(PlatformPlayerData pData)
	{
		if (pData.playerProgressHelper.PlayerProgress == null || pData.OnlinePlayerID == 0L)
		{
			return;
		}
		// Whether the player actually entered the match decides whether each progress update shows
		// a popup.
		bool hasEnteredMatch = pData.HasEnteredMatch;
		OnlineStats onlineStats = pData.playerProgressHelper.PlayerProgress.OnlineStats;
		if (onlineStats != null)
		{
			AchievementBase achievement = AchievementsList.GetAchievement("ACH_WIN_X_1VS1_MATCHES_L0");
			if (achievement != null && !achievement.IsCompleted(pData))
			{
				achievement.SetCurrentProgressCount(pData, onlineStats.WinsTotal, hasEnteredMatch);
			}
			// Higher tiers measure progress from the previous tier's threshold. With 130 total
			// wins, L0 gets 130 and L1 gets 30.
			AchievementBase achievement2 = AchievementsList.GetAchievement("ACH_WIN_X_1VS1_MATCHES_L1");
			if (achievement2 != null && !achievement2.IsCompleted(pData))
			{
				achievement2.SetCurrentProgressCount(pData, onlineStats.WinsTotal - 100, hasEnteredMatch);
			}
			AchievementBase achievement3 = AchievementsList.GetAchievement("ACH_PLAY_X_RANKED_MATCHES");
			if (achievement3 != null && !achievement3.IsCompleted(pData))
			{
				achievement3.SetCurrentProgressCount(pData, onlineStats.Ranked.startedMatches, hasEnteredMatch);
			}
		}
		LocalStats localStats = pData.playerProgressHelper.PlayerProgress.LocalStats;
		AchievementBase achievement4 = AchievementsList.GetAchievement("ACH_PLAY_X_COUCH_MATCHES_L0");
		if (achievement4 != null && !achievement4.IsCompleted(pData))
		{
			achievement4.SetCurrentProgressCount(pData, localStats.CouchPlayCount, hasEnteredMatch);
		}
		// Couch-play tiers are offset by 15 and then by 65 in total. With 80 couch matches, L0
		// gets 80, L1 gets 65 and L2 gets 15.
		AchievementBase achievement5 = AchievementsList.GetAchievement("ACH_PLAY_X_COUCH_MATCHES_L1");
		if (achievement5 != null && !achievement5.IsCompleted(pData))
		{
			achievement5.SetCurrentProgressCount(pData, localStats.CouchPlayCount - 15, hasEnteredMatch);
		}
		AchievementBase achievement6 = AchievementsList.GetAchievement("ACH_PLAY_X_COUCH_MATCHES_L2");
		if (achievement6 != null && !achievement6.IsCompleted(pData))
		{
			achievement6.SetCurrentProgressCount(pData, localStats.CouchPlayCount - 15 - 50, hasEnteredMatch);
		}
		AchievementBase achievement7 = AchievementsList.GetAchievement("ACH_WIN_X_AGAINST_AI_L0");
		if (achievement7 != null && !achievement7.IsCompleted(pData))
		{
			achievement7.SetCurrentProgressCount(pData, localStats.WinAgainstAICount, hasEnteredMatch);
		}
		// Wins against the AI tier upward the same way, with L1 counting from 10 wins. 25 wins
		// gives L1 a value of 15.
		AchievementBase achievement8 = AchievementsList.GetAchievement("ACH_WIN_X_AGAINST_AI_L1");
		if (achievement8 != null && !achievement8.IsCompleted(pData))
		{
			achievement8.SetCurrentProgressCount(pData, localStats.WinAgainstAICount - 10, hasEnteredMatch);
		}
		CheckMasteryAchievements(pData, hasEnteredMatch);
		Check1v1less10Percent(pData, hasEnteredMatch);
		// Variant, colour and arcade checks run only for the main player, because they read the
		// main player's store and arcade progression.
		if (pData == Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData)
		{
			CheckCharacterVariantAchievements(pData, hasEnteredMatch);
			CheckAllColorsUnlockedAchievements(pData, hasEnteredMatch);
			CheckArcadeModeAchievements(hasEnteredMatch);
		}
		// Progress is saved here only when the debug flag for local player progress is set.
		if (GameplayController.DEBUG.UseLocalPlayerProgress)
		{
			pData.SaveProgress(true, null);
		}
	}

	/// <summary>
	/// For every tower and every non-placeholder character, pushes the best arcade progress to
	/// "ARCADE_&lt;tower&gt;_&lt;id&gt;". It also completes "ARCADE_FLAWLESS_&lt;tower&gt;" when
	/// that tower's flawless flag is set. The flawless check does not depend on the character, and
	/// after the first completion IsCompleted skips the rest.
	/// </summary>
	private static void CheckArcadeModeAchievements(bool showPopup)
	{
		foreach (ArcadeModeManager.Tower tower in Enum.GetValues(typeof(ArcadeModeManager.Tower)))
		{
			string text = tower.ToString();
			int i = 0;
			int arrayLength = StoreManager.STORE.characters.Length;
			for (; i < arrayLength; i++)
			{
				HeroInfo heroInfo = StoreManager.STORE.characters[i];
				if (!heroInfo.placeholder)
				{
					int arcadeMaxProgress = ProgressionData.GetArcadeMaxProgress(tower, heroInfo.CharacterId);
					if (arcadeMaxProgress > 0)
					{
						AchievementBase achievement = AchievementsList.GetAchievement("ARCADE_" + text + "_" + heroInfo.CharacterId);
						if (achievement != null && !achievement.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
						{
							achievement.SetCurrentProgressCount(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData, arcadeMaxProgress, showPopup);
						}
					}
					if (ProgressionData.GetArcadeFlawless(tower))
					{
						AchievementBase achievement2 = AchievementsList.GetAchievement("ARCADE_FLAWLESS_" + text);
						if (achievement2 != null && !achievement2.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData))
						{
							achievement2.Complete(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData, showPopup);
						}
					}
				}
			}
		}
		// Counts a finished tower: in an arcade session whose current match index has reached the
		// tower's opponent limit, the main player's TowersCompleted goes up by one on this call.
		if (!ArcadeModeManager.PlayingArcadeModeInThisSession)
		{
			return;
		}
		ArcadeModeManager.Tower tower2 = ProgressionData.ArcadeModeTower;
		if (ProgressionData.ArcadeModeCurrentMatchIndex < ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)tower2])
		{
			return;
		}
		Singleton<MenuSelections>.Instance.MainPlayerSetup.PlayerProgressHelper.PlayerProgress.LocalStats.TowersCompleted++;
	}

	/// <summary>
	/// Counts characters whose level is exactly 15 and gives the same count to all three mastery
	/// tiers.
	/// </summary>
	private static void CheckMasteryAchievements(PlatformPlayerData pData, bool showPopup)
	{
		int num = 0;
		for (int i = 0; i < StoreManager.STORE.characters.Length; i++)
		{
			HeroInfo heroInfo = StoreManager.STORE.characters[i];
			if (heroInfo.placeholder)
			{
				continue;
			}
			int characterLevel = Singleton<StoreManager>.Instance.GetCharacterLevel(pData.playerProgressHelper.PlayerProgress, heroInfo.CharacterId);
			if (characterLevel == 15)
			{
				num++;
			}
		}
		AchievementBase achievement = AchievementsList.GetAchievement("ACH_MASTERY_L0_BRAWLERS");
		if (achievement != null && !achievement.IsCompleted(pData))
		{
			achievement.SetCurrentProgressCount(pData, num, showPopup);
		}
		AchievementBase achievement2 = AchievementsList.GetAchievement("ACH_MASTERY_L1_BRAWLERS");
		if (achievement2 != null && !achievement2.IsCompleted(pData))
		{
			achievement2.SetCurrentProgressCount(pData, num, showPopup);
		}
		AchievementBase achievement3 = AchievementsList.GetAchievement("ACH_MASTERY_L2_BRAWLERS");
		if (achievement3 != null && !achievement3.IsCompleted(pData))
		{
			achievement3.SetCurrentProgressCount(pData, num, showPopup);
		}
	}

	/// <summary>
	/// Does nothing until at least one such win is recorded. The tiers then count from offsets of
	/// 1, 11 and 36. With 40 wins, L0 through L3 receive 40, 39, 29 and 4.
	/// </summary>
	public static void Check1v1less10Percent(PlatformPlayerData pData, bool showPopup)
	{
		int win1v1less10percentCount = pData.playerProgressHelper.PlayerProgress.LocalStats.Win1v1less10percentCount;
		if (win1v1less10percentCount <= 0)
		{
			return;
		}
		AchievementBase achievement = AchievementsList.GetAchievement("ACH_1V1_L0_LESS_10_PERCENT");
		if (achievement != null && !achievement.IsCompleted(pData))
		{
			achievement.SetCurrentProgressCount(pData, win1v1less10percentCount, showPopup);
		}
		AchievementBase achievement2 = AchievementsList.GetAchievement("ACH_1V1_L1_LESS_10_PERCENT");
		if (achievement2 != null && !achievement2.IsCompleted(pData))
		{
			achievement2.SetCurrentProgressCount(pData, win1v1less10percentCount - 1, showPopup);
		}
		AchievementBase achievement3 = AchievementsList.GetAchievement("ACH_1V1_L2_LESS_10_PERCENT");
		if (achievement3 != null && !achievement3.IsCompleted(pData))
		{
			achievement3.SetCurrentProgressCount(pData, win1v1less10percentCount - 1 - 10, showPopup);
		}
		AchievementBase achievement4 = AchievementsList.GetAchievement("ACH_1V1_L3_LESS_10_PERCENT");
		if (achievement4 != null && !achievement4.IsCompleted(pData))
		{
			achievement4.SetCurrentProgressCount(pData, win1v1less10percentCount - 1 - 10 - 25, showPopup);
		}
	}

	/// <summary>
	/// The current kill streak goes unchanged to both the double and the triple KO achievements.
	/// </summary>
	public static void UpdateKillStrikeAchievements(PlatformPlayerData pData, int killStrike)
	{
		if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
		{
			return;
		}
		AchievementBase achievement = AchievementsList.GetAchievement("ACH_KO_DOUBLE");
		if (achievement != null && !achievement.IsCompleted(pData))
		{
			achievement.SetCurrentProgressCount(pData, killStrike);
		}
		AchievementBase achievement2 = AchievementsList.GetAchievement("ACH_KO_TRIPLE");
		if (achievement2 != null && !achievement2.IsCompleted(pData))
		{
			achievement2.SetCurrentProgressCount(pData, killStrike);
		}
	}

	/// <summary>
	/// Completes the steal achievement only when both the old and the new grabber are FrogCharacter
	/// and the new grabber's ControlledBy is the enum's zero value.
	/// </summary>
	public static void CheckGrabOpponentStolenAchievement(BrawlerCharacter oldGrabber, BrawlerCharacter newGrabber)
	{
		if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
		{
			return;
		}
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(newGrabber.Player.index);
		if (playerSetup.ControlledBy != 0 || !(oldGrabber is FrogCharacter) || !(newGrabber is FrogCharacter))
		{
			return;
		}
		AchievementBase achievement = AchievementsList.GetAchievement("ACH_STEAL_GRABBED_PACO");
		if (achievement != null && !achievement.IsCompleted(newGrabber.Player.PlayerSetup.platformData))
		{
			achievement.Complete(newGrabber.Player.PlayerSetup.platformData, true);
		}
	}

	/// <summary>
	/// Sets the lick count on the tongue achievement for player-controlled characters, except
	/// during replay playback.
	/// </summary>
	public static void CheckFrogLickingAchievement(BrawlerCharacter bc, int lickCount)
	{
		if ((GameplayController.Instance.MatchReplay == null || GameplayController.Instance.MatchReplay.IsRecording) && bc.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player)
		{
			AchievementBase achievement = AchievementsList.GetAchievement("ACH_TONGUE_TIED");
			if (achievement != null && !achievement.IsCompleted(bc.Player.PlayerSetup.platformData))
			{
				achievement.SetCurrentProgressCount(bc.Player.PlayerSetup.platformData, lickCount);
			}
		}
	}

	/// <summary>
	/// Any KO of a player-controlled victim during an arcade run on a tower other than HARD clears
	/// the flawless flag. This happens before the killer null check, so KOs without a killer also
	/// count.
	/// </summary>
	public static void CheckKOMovesAchievements(BrawlerCharacter victim, BrawlerCharacter killer, string killMoveName)
	{
		if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
		{
			return;
		}
		if (victim.Player.PlayerSetup.ControlledBy == CharacterControllerType.Player && ArcadeModeManager.PlayingArcadeModeInThisSession && ProgressionData.ArcadeModeTower != ArcadeModeManager.Tower.HARD)
		{
			ProgressionData.ArcadeModeFlawless = false;
		}
		if (!(killer != null))
		{
			return;
		}
		PlayerSetup playerSetup = killer.Player.PlayerSetup;
		// In an online multiplayer session, only the local player's own killer index counts, and
		// the killer must also be player-controlled.
		if ((Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex != (int)killer.Player.index) || playerSetup.ControlledBy != 0)
		{
			return;
		}
		// Completion needs an exact match on both the character ID string and the move name. A
		// renamed move or character would stop awarding these.
		if (playerSetup.CharacterId == "drifter")
		{
			if (killMoveName == "Drifter Special U Grab Land" || killMoveName == "Drifter Special U Grab Land Edge")
			{
				AchievementBase achievement = AchievementsList.GetAchievement("ACH_DRIFTER_DOWN_SLASH");
				if (achievement != null && !achievement.IsCompleted(killer.Player.PlayerSetup.platformData))
				{
					achievement.Complete(killer.Player.PlayerSetup.platformData, true);
				}
			}
		}
		else if (playerSetup.CharacterId == "cat" && (killMoveName == "Forward Attack Air Part3" || killMoveName == "Forward Attack Air Part3 HitConfirm"))
		{
			AchievementBase achievement2 = AchievementsList.GetAchievement("ACH_SEPH_FWD_KICK");
			if (achievement2 != null && !achievement2.IsCompleted(killer.Player.PlayerSetup.platformData))
			{
				achievement2.Complete(killer.Player.PlayerSetup.platformData, true);
			}
		}
	}

	/// <summary>
	/// Awards the chain-grab break to a player-controlled victim when the grabber's character ID is
	/// "monkey".
	/// </summary>
	public static void CheckComboBreakerAchievements(BrawlerCharacter grabber, BrawlerCharacter victim)
	{
		if ((GameplayController.Instance.MatchReplay == null || GameplayController.Instance.MatchReplay.IsRecording) && !(grabber.Player.PlayerSetup.CharacterId != "monkey"))
		{
			PlayerSetup playerSetup = victim.Player.PlayerSetup;
			if (playerSetup.ControlledBy == CharacterControllerType.Player)
			{
				AchievementBase achievement = AchievementsList.GetAchievement("ACH_APU_BREAK_CHAIN_GRAB");
				if (achievement != null && !achievement.IsCompleted(victim.Player.PlayerSetup.platformData))
				{
					achievement.Complete(victim.Player.PlayerSetup.platformData, true);
				}
			}
		}
	}

	/// <summary>
	/// Sets the reflect count as progress when the reflecting character is player-controlled,
	/// except during replay playback.
	/// </summary>
	public static void CheckDrifterReflectProjectileAchievement(int reflectCount, BrawlerCharacter bc)
	{
		if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
		{
			return;
		}
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(bc.Player.index);
		if (playerSetup.ControlledBy == CharacterControllerType.Player)
		{
			AchievementBase achievement = AchievementsList.GetAchievement("ACH_DRIFTER_REFLECT");
			if (achievement != null && !achievement.IsCompleted(bc.Player.PlayerSetup.platformData))
			{
				achievement.SetCurrentProgressCount(bc.Player.PlayerSetup.platformData, reflectCount);
			}
		}
	}

	/// <summary>
	/// Sets the ice platform count as progress for a player-controlled character, except during
	/// replay playback.
	/// </summary>
	public static void CheckWalrusIcePlatforms(int platformCount, BrawlerCharacter bc)
	{
		if (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording)
		{
			return;
		}
		PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(bc.Player.index);
		if (playerSetup.ControlledBy == CharacterControllerType.Player)
		{
			AchievementBase achievement = AchievementsList.GetAchievement("ACH_OLAF_BRIDGE");
			if (achievement != null && !achievement.IsCompleted(bc.Player.PlayerSetup.platformData))
			{
				achievement.SetCurrentProgressCount(bc.Player.PlayerSetup.platformData, platformCount);
			}
		}
	}

	/// <summary>
	/// Fires when two Hawk characters hit each other while both are in a fire-bird move and at
	/// least one of them is player-controlled. The attacker always gets the achievement; the victim
	/// gets it too only when multi-account support is on.
	/// </summary>
	public static void CheckCharacterHit(BrawlerCharacter victim, BrawlerCharacter attacker)
	{
		if (GameplayController.Instance.MatchReplay == null || GameplayController.Instance.MatchReplay.IsRecording)
		{
			PlayerSetup playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(victim.Player.index);
			PlayerSetup playerSetup2 = Singleton<MenuSelections>.Instance.GetPlayerSetup(attacker.Player.index);
			if ((playerSetup.ControlledBy == CharacterControllerType.Player || playerSetup2.ControlledBy == CharacterControllerType.Player) && victim is HawkCharacter && attacker is HawkCharacter && victim != null && attacker != null && IsMoveHawkFireBird(victim.CurrentMove.Move) && IsMoveHawkFireBird(attacker.CurrentMove.Move))
			{
				AchievementBase achievement = AchievementsList.GetAchievement("ACH_CHIEF_DBZ");
				if (achievement != null && !achievement.IsCompleted(attacker.Player.PlayerSetup.platformData))
				{
					achievement.Complete(attacker.Player.PlayerSetup.platformData, true);
				}
				if (Singleton<MenuSelections>.Instance.MultiAccountSupport && achievement != null && !achievement.IsCompleted(victim.Player.PlayerSetup.platformData))
				{
					achievement.Complete(victim.Player.PlayerSetup.platformData, true);
				}
			}
		}
	}

	/// <summary>
	/// True for seven exact move names, the Hawk up-special ground, air, fly and end variants. A
	/// null move gives false.
	/// </summary>
	private static bool IsMoveHawkFireBird(MoveInfo mInfo)
	{
		if (mInfo != null)
		{
			if (!(mInfo.moveName == "Hawk Special U") && !(mInfo.moveName == "Hawk Special Air U") && !(mInfo.moveName == "Hawk Special Air U Fly D") && !(mInfo.moveName == "Hawk Special Air U Fly F") && !(mInfo.moveName == "Hawk Special Air U Fly U") && !(mInfo.moveName == "Hawk Special U Fly F"))
			{
				return mInfo.moveName == "Hawk Special U End Fly";
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Expects dailyObjectives to be set. It picks the first objective with this ID that is not yet
	/// completed, so completed duplicates are passed over. The value goes to
	/// SetCurrentProgressCount, which keeps progress from going backward.
	/// </summary>
	public static void UpdateObjectiveProgress(string objectiveKey, int newProgress)
	{
		ObjectiveBase objectiveBase = null;
		int i = 0;
		int count = ObjectivesList.dailyObjectives.Count;
		for (; i < count; i++)
		{
			ObjectiveBase objectiveBase2 = ObjectivesList.dailyObjectives[i];
			if (!objectiveBase2.IsCompleted(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData) && objectiveBase2.ID == objectiveKey)
			{
				objectiveBase = objectiveBase2;
				break;
			}
		}
		if (objectiveBase != null)
		{
			objectiveBase.SetCurrentProgressCount(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData, newProgress);
		}
	}

	/// <summary>
	/// The direct cast throws if the ID names a different achievement type; a missing ID returns
	/// null and nothing is shown. The notification is shown without checking completion.
	/// </summary>
	public static void CheckForMasteryTitleAchievement(string ID)
	{
		MasteryLevelUpAchievement masteryLevelUpAchievement = (MasteryLevelUpAchievement)AchievementsList.GetAchievement(ID);
		if (masteryLevelUpAchievement != null)
		{
			GameModeHandler.ActiveMenuController.ShowAchievementNotification(masteryLevelUpAchievement);
		}
	}

	/// <summary>
	/// Re-runs only the check that matches the kind of unlocked item, with popups on by default.
	/// </summary>
	public static void ItemUnlockedCheck(StoreItem item)
	{
		if (item is HeroInfo)
		{
			CheckCharacterVariantAchievements(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);
		}
		else if (item is CharacterColorInfo)
		{
			CheckAllColorsUnlockedAchievements(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);
		}
	}

	/// <summary>
	/// Counts unlocked characters that are not drifter or wrestler, not unlocked by default, not
	/// exclusive and not placeholders. One such unlock completes ACH_UNLOCK_VARIANT, and the total
	/// is set on the all-variants achievement.
	/// </summary>
	private static void CheckCharacterVariantAchievements(PlatformPlayerData pData, bool showPopup = true)
	{
		int num = 0;
		for (int i = 0; i < StoreManager.STORE.characters.Length; i++)
		{
			HeroInfo heroInfo = StoreManager.STORE.characters[i];
			if (heroInfo.characterID != CharacterID.drifter && heroInfo.characterID != CharacterID.wrestler && !heroInfo.unlockedByDefault && !heroInfo.exclusiveItem && !heroInfo.placeholder && Singleton<StoreManager>.Instance.IsItemUnlocked(pData.playerProgressHelper.PlayerProgress, heroInfo.storeID))
			{
				num++;
			}
		}
		if (num <= 0)
		{
			return;
		}
		AchievementBase achievement = AchievementsList.GetAchievement("ACH_UNLOCK_VARIANT");
		if (achievement != null && !achievement.IsCompleted(pData))
		{
			achievement.Complete(pData, showPopup);
		}
		AchievementBase achievement2 = AchievementsList.GetAchievement("ACH_ALL_CHARACTER_VARIANTS");
		if (achievement2 != null && !achievement2.IsCompleted(pData))
		{
			achievement2.SetCurrentProgressCount(pData, num, showPopup);
		}
	}

	/// <summary>
	/// Returns before the nested count once ACH_ALL_COLORS is completed. Otherwise it counts
	/// unlocked colours that are not placeholders, not unlocked by default and not exclusive,
	/// across all non-placeholder characters.
	/// </summary>
	private static void CheckAllColorsUnlockedAchievements(PlatformPlayerData pData, bool showPopup = true)
	{
		AchievementBase achievement = AchievementsList.GetAchievement("ACH_ALL_COLORS");
		if (achievement == null || achievement.IsCompleted(pData))
		{
			return;
		}
		int num = 0;
		for (int i = 0; i < StoreManager.STORE.characters.Length; i++)
		{
			HeroInfo heroInfo = StoreManager.STORE.characters[i];
			if (!heroInfo.placeholder)
			{
				for (int j = 0; j < heroInfo.colorVariations.Length; j++)
				{
					CharacterColorInfo characterColorInfo = heroInfo.colorVariations[j];
					if (!characterColorInfo.placeholder && !characterColorInfo.unlockedByDefault && !characterColorInfo.exclusiveItem && Singleton<StoreManager>.Instance.IsItemUnlocked(pData.playerProgressHelper.PlayerProgress, characterColorInfo.storeID))
					{
						num++;
					}
				}
			}
		}
		achievement.SetCurrentProgressCount(pData, num, showPopup);
	}
}
