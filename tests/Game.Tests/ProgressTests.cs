/*
 * Checks the reward formulas and the progress built on them: mastery levels from XP, placement and
 * performance rewards, ranked unlock, mastery titles, achievements from unlocked items, and
 * match-end statistics. Each test gets its own StoreWorld, whose Progress record the code under
 * test updates. MatchEndStatsTests adds fighters to a disabled GameplayController so StatsManager
 * reads results that are already final.
 */
using System;
using UnityEngine;
using Xunit;

public class FormulasTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so DEBUG is replaced every time and BossRewards
	/// set in one test does not carry into the next.
	/// </summary>
	public FormulasTests()
	{
		GameplayController.DEBUG = ScriptableObject.CreateInstance<DebugInfo>();
	}

	/// <summary>
	/// XPRequiredByMasteryLevel(1) = 291 is where level 2 starts. At 290 XP the player is level 1,
	/// in the bracket from 0 to 291, and at 291 XP the player is level 2. At the level 15 cap,
	/// floor and ceiling are equal.
	/// </summary>
	[Fact]
	public void MasteryLevelsFollowTheXPCurveUpToLevelFifteen()
	{
		Assert.Equal(291, Formulas.XPRequiredByMasteryLevel(1));

		Formulas.XPrequiredBrackets start = Formulas.MasteryLevelByXP(290);
		Assert.Equal(1, start._levelNumber);
		Assert.Equal(0, start._levelFloor);
		Assert.Equal(291, start._levelCeil);
		Assert.Equal(2, Formulas.MasteryLevelByXP(291)._levelNumber);

		Formulas.XPrequiredBrackets top = Formulas.MasteryLevelByXP(int.MaxValue);
		Assert.Equal(15, top._levelNumber);
		Assert.Equal(Formulas.XPRequiredByMasteryLevel(15), top._levelFloor);
		Assert.Equal(top._levelFloor, top._levelCeil);
	}

	[Fact]
	public void PlacementRewardsScaleWithRankMatchLengthAndOnlinePlay()
	{
		// First of four: 4 ranks of 20 XP (10 coins), times 1.5 online and 1.3 past 180 s.
		Assert.Equal(156, Formulas.XPPlacement(1, 4, true, 1, 200));
		Assert.Equal(78, Formulas.CoinsPlacement(1, 4, true, 1, 200));
		// Last of four, offline, at 100 s: one rank of 20 XP with no multiplier.
		Assert.Equal(20, Formulas.XPPlacement(4, 4, false, 1, 100));
		// Under 30 s pays 30%, past 420 s 150%; a hero at top mastery earns no XP.
		Assert.Equal(24, Formulas.XPPlacement(1, 4, false, 1, 20));
		Assert.Equal(120, Formulas.XPPlacement(1, 4, false, 1, 500));
		Assert.Equal(0, Formulas.XPPlacement(1, 4, false, 15, 100));

		GameplayController.DEBUG.BossRewards = true;
		Assert.Equal(40000, Formulas.XPPlacement(1, 4, false, 1, 100));
	}

	[Fact]
	public void PerformanceRewardsCountAccuracyKillsLivesAndFalls()
	{
		PlayerStatistics stats = new PlayerStatistics();
		stats.playerStats.attackCount = 10;
		stats.playerStats.attackWithHitCount = 8;
		stats.playerStats.killCount = 2;
		stats.playerStats.lives = 3;
		// 43 for accuracy, 60 for kills, 108 for lives, plus 20% for opponents of average level 2.
		Assert.Equal(253, Formulas.XPPerformance(stats, 2f, false, 1, 100));
		Assert.Equal(0, Formulas.XPPerformance(stats, 2f, false, 15, 100));

		// Fewer than three hits per kill cuts to 30%, then falls take it down to 0 and no lower.
		stats.playerStats.attackWithHitCount = 4;
		stats.playerStats.fallCount = 5;
		Assert.Equal(0, Formulas.XPPerformance(stats, 2f, false, 1, 100));

		// Every match pays at least 10 coins; no hits at all earns no XP.
		PlayerStatistics idle = new PlayerStatistics();
		idle.playerStats.fallCount = 3;
		Assert.Equal(10, Formulas.CoinsPerformance(idle, false, 1, 100));
		Assert.Equal(0, Formulas.XPPerformance(idle, 0f, false, 1, 100));
	}
}

public class MasteryAndAchievementTests : IDisposable
{
	private readonly StoreWorld _world = new StoreWorld();

	public void Dispose()
	{
		_world.Dispose();
	}

	/// <summary>
	/// Sets XP to the threshold of the level below, which is where the given level begins. For
	/// example, level 2 gets XPRequiredByMasteryLevel(1) = 291.
	/// </summary>
	private void SetMastery(CharacterID hero, int level)
	{
		_world.Progress.EnsureCharacter(hero.ToString()).xp = Formulas.XPRequiredByMasteryLevel(level - 1);
	}

	/// <summary>
	/// Counts heroes at mastery 3 or higher. Hawk 3, frog 5 and cat 3 make three, so ranked stays
	/// locked until walrus reaches 3. With every hero cleared, the DEBUG flag alone unlocks it.
	/// </summary>
	[Fact]
	public void RankedUnlocksOnceFourHeroesReachMasteryThree()
	{
		int heroes;
		SetMastery(CharacterID.hawk, 3);
		SetMastery(CharacterID.frog, 5);
		SetMastery(CharacterID.cat, 3);
		SetMastery(CharacterID.walrus, 2);
		Assert.Equal(3, StoreManager.Instance.GetCharacterLevel(_world.Progress, "hawk"));
		Assert.False(StoreManager.Instance.IsRankedModeUnlocked(out heroes));
		Assert.Equal(3, heroes);

		SetMastery(CharacterID.walrus, 3);
		Assert.True(StoreManager.Instance.IsRankedModeUnlocked(out heroes));
		Assert.Equal(4, heroes);

		_world.Progress.characters.Clear();
		GameplayController.DEBUG.rankedModeUnlocked = true;
		Assert.True(StoreManager.Instance.IsRankedModeUnlocked(out heroes));
	}

	/// <summary>
	/// Hawk keeps the Epic rarity set on its hero info, frog's title comes out Rare, and the
	/// placeholder cameo gets no title. A frog at mastery 14 completes its title; hawk, whose XP
	/// was never set, does not.
	/// </summary>
	[Fact]
	public void MasteryTitlesSkipHiddenHeroesAndRaiseCommonToRare()
	{
		_world.Hero(CharacterID.hawk).itemRarity = ItemRarity.Epic;
		_world.Hero(CharacterID.cameo).placeholder = true;

		MasteryTitlesList.Init();

		Assert.Equal(ItemRarity.Epic, MasteryTitlesList.mastryTitles["hawk"].Rarity);
		Assert.Equal(ItemRarity.Rare, MasteryTitlesList.mastryTitles["frog"].Rarity);
		Assert.Equal("MT_PACO", MasteryTitlesList.mastryTitles["frog"].DisplayName);
		Assert.False(MasteryTitlesList.mastryTitles.ContainsKey("cameo"));

		SetMastery(CharacterID.frog, 14);
		Assert.True(MasteryTitlesList.mastryTitles["frog"].IsCompleted(_world.Progress));
		Assert.False(MasteryTitlesList.mastryTitles["hawk"].IsCompleted(_world.Progress));
	}

	[Fact]
	public void UnlockingAHeroCompletesTheFirstVariantAchievementAndCountsTowardAll()
	{
		// Steam is started so SteamUserStats can be queried, and the finally block destroys it
		// even when an assertion fails.
		GameObject steam = StoreWorld.StartSteam();
		try
		{
			UnlockHeroes();
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(steam);
		}
	}

	private void UnlockHeroes()
	{
		MasteryTitlesList.Init();
		AchievementsList.Init();
		PlatformPlayerData player = MenuSelections.Instance.MainPlayerSetup.platformData;

		// Drifter and the wrestler are not variants: unlocking them counts for nothing.
		_world.Progress.items.Add(_world.Hero(CharacterID.drifter).storeID);
		AchievementsManager.ItemUnlockedCheck(_world.Hero(CharacterID.drifter));
		Assert.False(AchievementsList.GetAchievement("ACH_UNLOCK_VARIANT").IsCompleted(player));

		// Both variants are owned before the check runs for only one of them, and the progress
		// count still includes both.
		_world.Progress.items.Add(_world.Hero(CharacterID.hawk_plague).storeID);
		_world.Progress.items.Add(_world.Hero(CharacterID.frog_shark).storeID);
		AchievementsManager.ItemUnlockedCheck(_world.Hero(CharacterID.frog_shark));

		Assert.True(_world.Progress.Achievements["ACH_UNLOCK_VARIANT"].completed);
		bool onSteam;
		Assert.True(Steamworks.SteamUserStats.GetAchievement("ACH_UNLOCK_VARIANT", out onSteam) && onSteam);
		Assert.True(Steamworks.SteamUserStats.GetAchievement("ACH_ALL_CHARACTER_VARIANTS", out onSteam) && !onSteam);
		AchievementBase all = AchievementsList.GetAchievement("ACH_ALL_CHARACTER_VARIANTS");
		// The total is the character count minus the two non-variants named above.
		Assert.Equal(_world.Store.characters.Length - 2, all.TotalProgressCount);
		Assert.Equal(2, all.GetCurrentProgressCount(player));
		Assert.False(all.IsCompleted(player));

		// Progress never goes back.
		all.SetCurrentProgressCount(player, 1);
		Assert.Equal(2, all.GetCurrentProgressCount(player));
	}

	[Fact]
	public void UnlockingSkinsCountsOnlyPaidNonExclusiveOnes()
	{
		MasteryTitlesList.Init();
		AchievementsList.Init();
		PlatformPlayerData player = MenuSelections.Instance.MainPlayerSetup.platformData;
		HeroInfo cat = _world.Hero(CharacterID.cat);
		// Colour 2 is exclusive and colour 1 is not. Both are owned, yet only one counts.
		cat.colorVariations[2].exclusiveItem = true;
		_world.Progress.items.Add(cat.colorVariations[1].storeID);
		_world.Progress.items.Add(cat.colorVariations[2].storeID);

		AchievementsManager.ItemUnlockedCheck(cat.colorVariations[1]);

		Assert.Equal(1, AchievementsList.GetAchievement("ACH_ALL_COLORS").GetCurrentProgressCount(player));
	}
}

public class MatchEndStatsTests : IDisposable
{
	private readonly StoreWorld _world = new StoreWorld();
	private readonly GameObject _camera;
	private readonly GameObject _gameplay;

	public MatchEndStatsTests()
	{
		_camera = new GameObject("Main Camera");
		_camera.tag = "MainCamera";
		_camera.AddComponent<Camera>();
		GameplayController.GAMEPLAY_CONFIG = ScriptableObject.CreateInstance<GameplayInfo>();
		GameplayController.GAMEPLAY_CONFIG.gameSpeed = 1f;
		EntryPoint.PRELOADED_CONFIG = ScriptableObject.CreateInstance<PreloadedConfig>();
		_gameplay = new GameObject("GameplayController");
		// The match has ended: its controller is no longer stepped.
		_gameplay.AddComponent<GameplayController>().enabled = false;
	}

	/// <summary>
	/// Fighter objects are not children of the controller, so each is destroyed on its own before
	/// it. The config statics are cleared afterwards.
	/// </summary>
	public void Dispose()
	{
		foreach (BrawlerCharacterController controller in _gameplay.GetComponent<GameplayController>().CharacterControllers)
		{
			UnityEngine.Object.DestroyImmediate(controller.gameObject);
		}
		UnityEngine.Object.DestroyImmediate(_gameplay);
		UnityEngine.Object.DestroyImmediate(_camera);
		GameplayController.GAMEPLAY_CONFIG = null;
		EntryPoint.PRELOADED_CONFIG = null;
		_world.Dispose();
	}

	// A fighter that took part, as SpawnController leaves it, with the place it finished in.
	private void Fighter(PlayerIndex index, CharacterControllerType type, int team, byte placement)
	{
		PlayerSetup setup = MenuSelections.Instance.GetPlayerSetup(index);
		setup.ControlledBy = type;
		setup.TeamIndex = team;
		GameObject go = new GameObject(index + " Controller");
		// The object is created inactive, so Awake and OnEnable do not run when the controller
		// component is added.
		go.SetActive(false);
		BrawlerCharacterController controller = type == CharacterControllerType.AI ? (BrawlerCharacterController)go.AddComponent<AIController>() : go.AddComponent<PlayerController>();
		Player player = new Player { index = index, controller = controller };
		// The Player sits in a private field declared on RageDamageReceiver, so it has to be set
		// by reflection.
		typeof(RageDamageReceiver).GetField("_player", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(controller, player);
		controller.statistics = new PlayerStatistics();
		controller.statistics.playerStats.placement = placement;
		GameplayController.Instance.CharacterControllers.Add(controller);
	}

	/// <summary>
	/// Player 1, the only human, places first over two CPUs. The match counts as couch play against
	/// AIs and as a win against AI, but not as plain couch play.
	/// </summary>
	[Fact]
	public void ALoneHumanWhoBeatsTheCpusCountsAWinAgainstAI()
	{
		Fighter(PlayerIndex.Player1, CharacterControllerType.Player, 0, 1);
		Fighter(PlayerIndex.Player2, CharacterControllerType.AI, 1, 2);
		Fighter(PlayerIndex.Player3, CharacterControllerType.AI, 2, 3);

		StatsManager.MatchEnded(false, MultiplayerGameType.QuickMatch);

		Assert.Equal(1, _world.Progress.LocalStats.CouchPlayAgainstAIs);
		Assert.Equal(0, _world.Progress.LocalStats.CouchPlayCount);
		Assert.Equal(1, _world.Progress.LocalStats.WinAgainstAICount);
	}

	/// <summary>
	/// With a second human in the match, it counts only as couch play. Player 1's first place earns
	/// no AI win, even though a CPU took part.
	/// </summary>
	[Fact]
	public void ACouchMatchWonOverAnotherHumanIsNoWinAgainstAI()
	{
		Fighter(PlayerIndex.Player1, CharacterControllerType.Player, 0, 1);
		Fighter(PlayerIndex.Player2, CharacterControllerType.Player, 1, 3);
		Fighter(PlayerIndex.Player3, CharacterControllerType.AI, 2, 2);

		StatsManager.MatchEnded(false, MultiplayerGameType.QuickMatch);

		Assert.Equal(1, _world.Progress.LocalStats.CouchPlayCount);
		Assert.Equal(0, _world.Progress.LocalStats.CouchPlayAgainstAIs);
		Assert.Equal(0, _world.Progress.LocalStats.WinAgainstAICount);
	}
}
