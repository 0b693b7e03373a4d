/*
 * Checks how the arcade mode builds its three towers of CPU fights for a chosen player character,
 * and how a run's state is kept in FilePrefs. Tower generation is reached by reflection.
 * StartNewArcadeMode, WinMatch, LoseMatch and StartNewMatch are then driven against a fresh
 * MatchWorld, and the test reads the ARCADE_MODE_* keys back. The prefs carry everything from one
 * call to the next: the tower, difficulty and flawless flag left by one call decide what the next
 * call does. For that reason each test seeds those keys before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

public class ArcadeModeManagerTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own world, and Dispose
	/// releases it afterwards.
	/// </summary>
	readonly MatchWorld _world = new MatchWorld();

	public void Dispose()
	{
		_world.Dispose();
	}

	// The tower screen calls this when it opens (it is internal to the game assembly).
	static void GenerateAllTowers(CharacterID player)
	{
		// The method is static and non-public, so it is invoked with a null target; if GetMethod
		// finds nothing, the call fails with a NullReferenceException.
		typeof(ArcadeModeManager).GetMethod("GenerateAllTowers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { player });
	}

	/// <summary>
	/// Maps a character variation to the base of its family, which is what every family check in
	/// these tests compares.
	/// </summary>
	static CharacterID Base(CharacterID id)
	{
		return StoreManager.CharacterVariationBase(id);
	}

	[Fact]
	public void TowersLeaveOutThePlayersFamilyAndANewRunIsSaved()
	{
		GenerateAllTowers(CharacterID.hawk);

		// Indexed by the tower's enum value, so the towers must have the values 0, 1 and 2 in
		// order, giving one, two and three opponents per fight.
		int[] opponentsPerMatch = { 1, 2, 3 };
		foreach (ArcadeModeManager.Tower tower in Enum.GetValues(typeof(ArcadeModeManager.Tower)))
		{
			List<ArcadeModeManager.ArcadeModeMatch> matches = ArcadeModeManager.TowersMatches[tower];
			Assert.Equal(ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[(int)tower], matches.Count);
			// The bound stops before the last entry, the boss fight, which has its own rules
			// below.
			for (int i = 0; i < matches.Count - 1; i++)
			{
				Assert.Equal(i, matches[i].matchIndex);
				Assert.Equal(opponentsPerMatch[(int)tower], matches[i].cpuID.Length);
				Assert.DoesNotContain(matches[i].cpuID, id => Base(id) == CharacterID.hawk);
			}
			// The last fight is one family, three strong.
			CharacterID[] boss = matches[matches.Count - 1].cpuID;
			Assert.Equal(3, boss.Length);
			Assert.Single(boss.Select(Base).Distinct());
			Assert.NotEqual(CharacterID.hawk, Base(boss[0]));
		}

		// Colour index 2, starting at match index 0; a new run also starts flawless, as the stored
		// 1 shows.
		ArcadeModeManager.StartNewArcadeMode(CharacterID.hawk, 2, 0, ArcadeModeManager.Tower.MEDIUM);

		FilePrefs prefs = _world.Prefs;
		Assert.Equal((int)ArcadeModeManager.Tower.MEDIUM, prefs.GetInt("ARCADE_MODE_TOWER", -1));
		Assert.Equal((int)CharacterID.hawk, prefs.GetInt("ARCADE_MODE_PLAYER_CHARACTER", -1));
		Assert.Equal(2, prefs.GetInt("ARCADE_MODE_PLAYER_CHARACTER_COLOR_INDEX", -1));
		Assert.Equal(0, prefs.GetInt("ARCADE_MODE_MATCH_INDEX", -1));
		Assert.Equal(1, prefs.GetInt("ARCADE_MODE_FLAWLESS", -1));
		Assert.True(ArcadeModeManager.ArcadeModeInProgressBetweenMultipleGameSessions());

		ArcadeModeManager.ArcadeModeMatch first = ArcadeModeManager.GetNextMatchData();
		Assert.Equal(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.MEDIUM][0].cpuID, first.cpuID);
		List<ArcadeModeManager.ArcadeModeMatch> saved = ArcadeModeManager.GetArcadeTowerInProgressData();
		Assert.Equal(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.MEDIUM].Select(m => m.cpuID), saved.Select(m => m.cpuID));
	}

	[Fact]
	public void ANewRunStartsAtItsTowersDifficultyWhateverTowerWasPlayedBefore()
	{
		// StartNewMatch fills the menu's player setups and game mode, so input, store, joystick
		// mapper and multiplayer singletons must exist before it is called.
		_world.Input();
		_world.Store();
		_world.Single<JoystickMapper>();
		_world.Single<NORDEVEXMultiplayer>();
		GenerateAllTowers(CharacterID.hawk);
		FilePrefs prefs = _world.Prefs;

		// A hard climb won a fight earlier in this session.
		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.HARD);
		prefs.SetInt("ARCADE_MODE_DIFFICULTY", 8);
		// Leaves a difficulty of 8 from the hard run in the prefs, which the new run must not
		// inherit.
		ArcadeModeManager.WinMatch();

		ArcadeModeManager.StartNewArcadeMode(CharacterID.hawk, 0, 0, ArcadeModeManager.Tower.EASY);
		// The easy tower's starting difficulty, 3, is set whatever value was left in the prefs.
		Assert.Equal(3, prefs.GetInt("ARCADE_MODE_DIFFICULTY", -1));

		ArcadeModeManager.StartNewMatch();

		Assert.True(ArcadeModeManager.PlayingArcadeModeInThisSession);
		// Seat 1 is the CPU; it takes the first opponent of the first easy fight.
		PlayerSetup cpu = _world.Menu.GetPlayerSetup(1);
		Assert.Equal(ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.EASY][0].cpuID[0].ToString(), cpu.CharacterId);
		Assert.Equal(CharacterControllerType.AI, cpu.ControlledBy);
		Assert.Equal(1, cpu.TeamIndex);
		Assert.Equal(3, cpu.CpuDifficulty);
		Assert.Equal(GameMode.TimedStock, _world.Menu.GameMode);
		Assert.Equal(3, _world.Menu.StockCount);
	}

	[Fact]
	public void HiddenAndPlaceholderHeroesNeverFightAndTheBossFallsBackToTheBase()
	{
		// Only the cat family is offered, and of it the demon is a placeholder.
		foreach (HeroInfo hero in EntryPoint.GLOBAL_CONFIG.store.characters)
		{
			// Everything outside the cat family becomes a placeholder, and so does cat_demon,
			// which leaves cat, cat_druid and cat_insect.
			hero.placeholder = Base(hero.characterID) != CharacterID.cat || hero.characterID == CharacterID.cat_demon;
		}
		// hiddenInStore is private, so it is set by reflection; after this only cat and cat_druid
		// may be picked.
		typeof(StoreItem).GetField("hiddenInStore", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_world.Hero(CharacterID.cat_insect), true);

		GenerateAllTowers(CharacterID.hawk);

		List<ArcadeModeManager.ArcadeModeMatch> easy = ArcadeModeManager.TowersMatches[ArcadeModeManager.Tower.EASY];
		// With two heroes left, the easy tower holds one regular fight and the boss. The boss
		// family has just one usable variation beside its base, so the third slot repeats the base
		// cat.
		Assert.Equal(2, easy.Count);
		Assert.Equal(new[] { CharacterID.cat }, easy[0].cpuID);
		Assert.Equal(new[] { CharacterID.cat, CharacterID.cat_druid, CharacterID.cat }, easy[1].cpuID);
	}

	[Fact]
	public void WinningClimbsAndHardensAndOnlyAFlawlessFinishIsRecordedAsFlawless()
	{
		FilePrefs prefs = _world.Prefs;
		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.EASY);
		prefs.SetInt("ARCADE_MODE_PLAYER_CHARACTER", (int)CharacterID.frog);
		prefs.SetInt("ARCADE_MODE_FLAWLESS", 1);
		prefs.SetInt("ARCADE_MODE_DIFFICULTY", 7);
		prefs.SetInt("ARCADE_MODE_DIED_LAST_MATCH", 1);

		// With no match index stored, one win leaves it at 1. The same win raises difficulty from
		// 7 to 8, clears the died flag and records max progress 1 for frog on easy. Flawless is
		// not recorded, because this is not the last fight.
		ArcadeModeManager.WinMatch();
		Assert.Equal(1, prefs.GetInt("ARCADE_MODE_MATCH_INDEX", -1));
		Assert.Equal(8, prefs.GetInt("ARCADE_MODE_DIFFICULTY", -1));
		Assert.Equal(0, prefs.GetInt("ARCADE_MODE_DIED_LAST_MATCH", -1));
		Assert.Equal(1, ProgressionData.GetArcadeMaxProgress(ArcadeModeManager.Tower.EASY, "frog"));
		Assert.False(ProgressionData.GetArcadeFlawless(ArcadeModeManager.Tower.EASY));

		// Difficulty tops out at 8; winning the last fight of a flawless run marks the tower.
		prefs.SetInt("ARCADE_MODE_MATCH_INDEX", ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[0] - 1);
		ArcadeModeManager.WinMatch();
		Assert.Equal(8, prefs.GetInt("ARCADE_MODE_DIFFICULTY", -1));
		// Max progress equals the tower size once its last fight is won.
		Assert.Equal(ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[0], ProgressionData.GetArcadeMaxProgress(ArcadeModeManager.Tower.EASY, "frog"));
		Assert.True(ProgressionData.GetArcadeFlawless(ArcadeModeManager.Tower.EASY));
		// Flawless is recorded per tower: only easy, the tower of this run, is marked.
		Assert.False(ProgressionData.GetArcadeFlawless(ArcadeModeManager.Tower.MEDIUM));
	}

	[Fact]
	public void LosingEasesDownToTheTowersFloorAndEndsTheFlawlessRun()
	{
		FilePrefs prefs = _world.Prefs;
		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.MEDIUM);
		prefs.SetInt("ARCADE_MODE_DIFFICULTY", 6);
		prefs.SetInt("ARCADE_MODE_FLAWLESS", 1);

		// One loss lowers the difficulty by one (6 to 5), clears the flawless flag and sets the
		// died flag.
		ArcadeModeManager.LoseMatch();
		Assert.Equal(5, prefs.GetInt("ARCADE_MODE_DIFFICULTY", -1));
		Assert.Equal(0, prefs.GetInt("ARCADE_MODE_FLAWLESS", -1));
		Assert.Equal(1, prefs.GetInt("ARCADE_MODE_DIED_LAST_MATCH", -1));

		ArcadeModeManager.LoseMatch();
		// 5 is the medium tower's floor, so a second loss leaves the difficulty there.
		Assert.Equal(5, prefs.GetInt("ARCADE_MODE_DIFFICULTY", -1));

		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.EASY);
		prefs.SetInt("ARCADE_MODE_DIFFICULTY", 0);
		ArcadeModeManager.LoseMatch();
		// On the easy tower a difficulty already at 0 stays at 0.
		Assert.Equal(0, prefs.GetInt("ARCADE_MODE_DIFFICULTY", -1));
	}
}
