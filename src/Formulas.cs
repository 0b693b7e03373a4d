/*
 * Computes end-of-match XP and coin rewards and maps accumulated XP to mastery levels.
 * XPRequiredByMasteryLevel defines the XP threshold curve, and MasteryLevelByXP walks that curve
 * to find the bracket that holds a given total. Each reward method builds a base amount from match
 * statistics, placement or CPU opponent levels, then scales it by the shared RewardsMultiplier.
 * OtherPlayersAverageLevel and CoinsCPUDifficulty read the live character list from
 * GameplayController.Instance, so they depend on a running match.
 */
using UnityEngine;

// Token: 0x020004D1 RID: 1233
public static class Formulas
{
	private const int MaxMasteryLevel = 15;

	public static int XPRequiredByMasteryLevel(int masteryLevel)
	{
		// Level 0 returns 0 rather than 100, so the curve starts at zero.
		if (masteryLevel == 0)
		{
			return 0;
		}
		// For level 1, 7 to the power 2.7 is about 191.3, so the threshold is floor(291.3) = 291.
		return Mathf.FloorToInt(100f + Mathf.Pow(7f * masteryLevel, 2.7f));
	}

	public static Formulas.XPrequiredBrackets MasteryLevelByXP(int XP)
	{
		// Returns the first level whose threshold exceeds XP. For example, XP 200 is below 291, so
		// the result is the bracket (0, 291, level 1).
		for (int level = 1; level <= MaxMasteryLevel; level++)
		{
			int levelCeil = XPRequiredByMasteryLevel(level);
			if (XP < levelCeil)
			{
				return new Formulas.XPrequiredBrackets(XPRequiredByMasteryLevel(level - 1), levelCeil, level);
			}
		}
		// At or beyond the level-15 threshold, the floor and ceiling are equal, so the bracket
		// stays at level 15.
		int maxXP = XPRequiredByMasteryLevel(MaxMasteryLevel);
		return new Formulas.XPrequiredBrackets(maxXP, maxXP, MaxMasteryLevel);
	}

	public static int XPPerformance(PlayerStatistics stats, float otherPlayersAverageLevel, bool isOnlineMatch, int heroMastery, int secondsPlayed)
	{
		float accuracy = stats.playerStats.GetAccuracy();
		// Zero accuracy, or a hero already at maximum mastery, earns no XP.
		if (accuracy == 0f || heroMastery >= MaxMasteryLevel)
		{
			return 0;
		}
		int xp = 0;
		xp += Mathf.RoundToInt(30f * accuracy * 1.8f);
		xp += Mathf.RoundToInt((float)(30 * stats.playerStats.killCount));
		xp += Mathf.RoundToInt(30 * stats.playerStats.lives * 1.2f);
		float hitFactor = 1f;
		// Fewer than three hitting attacks per kill cuts the base XP to 30 percent.
		if (stats.playerStats.attackWithHitCount < 3 * stats.playerStats.killCount)
		{
			hitFactor = 0.3f;
		}
		xp = Mathf.RoundToInt(xp * hitFactor);
		xp -= Mathf.RoundToInt(30 * stats.playerStats.fallCount * 0.8f);
		// The clamp applies after the fall penalty. Each point of average opponent level then adds
		// 10 percent.
		xp = Mathf.Clamp(xp, 0, 1000);
		xp += Mathf.RoundToInt(xp * otherPlayersAverageLevel * 0.1f);
		return Mathf.RoundToInt(xp * RewardsMultiplier(heroMastery, secondsPlayed, isOnlineMatch));
	}

	public static float OtherPlayersAverageLevel(BrawlerCharacterController bcc)
	{
		float levelSum = 0f;
		int otherCount = 0;
		for (int i = 0, count = GameplayController.Instance.CharacterControllers.Count; i < count; i++)
		{
			BrawlerCharacterController other = GameplayController.Instance.CharacterControllers[i];
			if (other != bcc)
			{
				otherCount++;
				levelSum += other.Player.PlayerSetup.CharacterLevel;
			}
		}
		levelSum /= otherCount;
		return levelSum;
	}

	public static int XPPlacement(int placement, int totalPlayers, bool isOnlineMatch, int heroMastery, int secondsPlayed)
	{
		if (heroMastery >= MaxMasteryLevel)
		{
			return 0;
		}
		// Placement 1 of 4 gives 20 * 4 = 80, and last place gives 20, before the multiplier.
		return Mathf.RoundToInt(20 * (totalPlayers - placement + 1) * RewardsMultiplier(heroMastery, secondsPlayed, isOnlineMatch));
	}

	private static float RewardsMultiplier(int heroMastery, int secondsPlayed, bool isOnlineMatch)
	{
		float matchFactor = 1f;
		if (isOnlineMatch)
		{
			matchFactor = 1.5f;
		}
		else if (heroMastery >= 5)
		{
			matchFactor = 1f;
		}
		float timeFactor = 1f;
		// The check for more than 420 seconds must come before the check for more than 180, or
		// long matches would get only 1.3.
		if (secondsPlayed < 30)
		{
			timeFactor = 0.3f;
		}
		else if (secondsPlayed > 420)
		{
			timeFactor = 1.5f;
		}
		else if (secondsPlayed > 180)
		{
			timeFactor = 1.3f;
		}
		if (GameplayController.DEBUG.BossRewards)
		{
			matchFactor *= 500f;
		}
		return matchFactor * timeFactor;
	}

	public static int CoinsPerformance(PlayerStatistics stats, bool isOnlineMatch, int heroMastery, int secondsPlayed)
	{
		int coins = 0;
		coins += Mathf.RoundToInt(10f * stats.playerStats.GetAccuracy() * 1.8f);
		coins += Mathf.RoundToInt((float)(10 * stats.playerStats.killCount));
		coins -= Mathf.RoundToInt(10 * stats.playerStats.fallCount * 0.8f);
		coins += Mathf.RoundToInt(10 * stats.playerStats.lives * 1.2f);
		// Unlike XP, coins have a floor of 10 before the multiplier.
		coins = Mathf.Clamp(coins, 10, 10000);
		return Mathf.RoundToInt(coins * RewardsMultiplier(heroMastery, secondsPlayed, isOnlineMatch));
	}

	public static int CoinsPlacement(int placement, int totalPlayers, bool isOnlineMatch, int heroMastery, int secondsPlayed)
	{
		// There is no mastery cap here, unlike XPPlacement.
		return Mathf.RoundToInt(10 * (totalPlayers - placement + 1) * RewardsMultiplier(heroMastery, secondsPlayed, isOnlineMatch));
	}

	public static int CoinsCPUDifficulty(PlayerStatistics stats, BrawlerCharacterController bcc, int heroMastery, int secondsPlayed, bool isOnlineMatch)
	{
		float levelSum = 0f;
		int cpuCount = 0;
		for (int i = 0, count = GameplayController.Instance.CharacterControllers.Count; i < count; i++)
		{
			BrawlerCharacterController other = GameplayController.Instance.CharacterControllers[i];
			// Only AI-controlled opponents other than bcc count toward the average.
			if (other != bcc && other.Player.PlayerSetup.ControlledBy == CharacterControllerType.AI)
			{
				cpuCount++;
				levelSum += other.Player.PlayerSetup.CharacterLevel;
			}
		}
		if (cpuCount > 0)
		{
			levelSum /= cpuCount;
			// Kills are capped at 6. For example, an average level of 4 with 6 kills gives 2.5 * 4
			// * 6 = 60 before the multiplier.
			int kills = Mathf.Clamp((int)stats.playerStats.killCount, 0, 6);
			return Mathf.RoundToInt(2.5f * levelSum * kills * RewardsMultiplier(heroMastery, secondsPlayed, isOnlineMatch));
		}
		return 0;
	}

	// Token: 0x02000514 RID: 1300
	public struct XPrequiredBrackets
	{
		// Token: 0x06001C42 RID: 7234 RVA: 0x000D469F File Offset: 0x000D329F
		public XPrequiredBrackets(int levelFloor, int levelCeil, int levelNumber)
		{
			this._levelFloor = levelFloor;
			this._levelCeil = levelCeil;
			// The level is stored as a byte, which holds levels up to the cap of 15.
			this._levelNumber = (byte)levelNumber;
		}

		// Token: 0x04002432 RID: 9266
		public int _levelFloor;

		// Token: 0x04002433 RID: 9267
		public int _levelCeil;

		// Token: 0x04002434 RID: 9268
		public byte _levelNumber;
	}
}
