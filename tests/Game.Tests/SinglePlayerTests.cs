/*
 * Drives SinglePlayerManager through whole single-player runs. The constructor takes the manager
 * from a MatchWorld and writes, by reflection, a config into its private _config that allows
 * SuddenDeath and OverPowered on difficulties 1 to 3. Run state lives in FilePrefs under the
 * SINGLE_PLAYER_MODE_* keys. Tests either let the manager write those keys or set them by hand,
 * and then CacheGameModeSetup reads them back. The tests check that each mode of a level is played
 * once, that finishing a level raises the difficulty, that a saved run resumes with its remaining
 * modes, that clearing the top difficulty ends the run, and how CPU colours are picked.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SinglePlayerManagerTests : IDisposable
{
	readonly MatchWorld _world = new MatchWorld();
	readonly SinglePlayerManager _manager;
	readonly SinglePlayerConfig _config;

	public SinglePlayerManagerTests()
	{
		_manager = _world.Single<SinglePlayerManager>();
		// Initialize loads this config from the single player bundle.
		_config = ScriptableObject.CreateInstance<SinglePlayerConfig>();
		_config.allowedGameModes = new List<SinglePlayerModeType> { SinglePlayerModeType.SuddenDeath, SinglePlayerModeType.OverPowered };
		_config.MinDifficultyLevel = 1;
		_config.MaxDifficultyLevel = 3;
		// This must come before any manager call, because every method below reads the allowed
		// modes and the difficulty bounds from this field.
		typeof(SinglePlayerManager).GetField("_config", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_manager, _config);
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	/// <summary>
	/// Every mode other than SuddenDeath maps to the OverPower class.
	/// </summary>
	static Type ModeClass(SinglePlayerModeType mode)
	{
		return mode == SinglePlayerModeType.SuddenDeath ? typeof(SuddenDeathSPGameMode) : typeof(OverPowerSPGameMode);
	}

	[Fact]
	public void ARunPlaysEachModeOnceThenMovesToTheNextDifficulty()
	{
		_manager.SaveInitialProgressSetup();
		FilePrefs prefs = _world.Prefs;
		// Setup holds the allowed modes as a mask, progress holds the modes completed so far (none
		// yet), and difficulty starts at the config's minimum.
		Assert.Equal(3, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", -1));
		Assert.Equal(0, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", -1));
		Assert.Equal(1, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));

		_manager.CacheGameModeSetup();
		BaseGameMode firstMode = _manager.GetNextSinglePlayermode();
		// Either mode may come first, so the test takes its type from the instance instead of
		// assuming an order.
		SinglePlayerModeType first = firstMode is SuddenDeathSPGameMode ? SinglePlayerModeType.SuddenDeath : SinglePlayerModeType.OverPowered;
		Assert.IsType(ModeClass(first), firstMode);

		_manager.CompleteCurrentGameMode(30);
		Assert.Equal((int)first, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", -1));
		Assert.Equal(1, _manager.GetCurrentDifficulityProgress());
		Assert.Equal(2, _manager.GetTotalStagesOnLeve());
		// XOR of the full mask with the finished mode leaves the one mode still to play, and that
		// mode must come next.
		Assert.IsType(ModeClass((SinglePlayerModeType.SuddenDeath | SinglePlayerModeType.OverPowered) ^ first), _manager.GetNextSinglePlayermode());

		// Scores add up (30 + 12 = 42). Finishing the level's last mode clears progress to 0 and
		// raises the difficulty from 1 to 2.
		_manager.CompleteCurrentGameMode(12);
		Assert.Equal(42, _manager.GetCurrentScore());
		Assert.Equal(0, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", -1));
		Assert.Equal(2, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));
	}

	[Fact]
	public void ANewRunLoadsItsFirstModeAndKeepsItsHeroApartFromTheArcadeRun()
	{
		// Input, store and joystick mapper are set up first because StartNewMatch goes through the
		// menu and loading flow.
		_world.Input();
		_world.Store();
		_world.Single<JoystickMapper>();
		_config.SD_PlayTimeSeconds = 30;
		_config.OP_PlayTimeSeconds = 45;
		PlayerSetup one = _world.Menu.GetPlayerSetup(0);
		one.CharacterId = "walrus";

		// What character select does once the hero is confirmed.
		_manager.StartNewMatch();

		Assert.True(EntryPoint.Instance.IsLoading);
		Assert.Equal(GameMode.SinglePlayer, _world.Menu.GameMode);
		SinglePlayerGameMode first = _manager.GetNextSinglePlayermode();
		Assert.NotNull(first);
		Assert.Equal(CharacterID.walrus, _manager.GetCurrentHero());
		// A single-player run must not count as an arcade run in progress.
		Assert.False(ArcadeModeManager.ArcadeModeInProgressBetweenMultipleGameSessions());

		// Each mode plays for its own time.
		GameModeHandler handler = _world.Make("GameMode").AddComponent<GameModeHandler>();
		// Initialize reads OP_PlayTimeSeconds (45) into the menu's game time; SD_PlayTimeSeconds
		// is set to 30 to prove the two are kept apart.
		handler.StartCoroutine(new OverPowerSPGameMode().Initialize());
		Assert.Equal(45, _world.Menu.GameTimeSeconds);

		// The run resumes where it was left.
		_manager.CompleteCurrentGameMode(10);
		// Starting with true resumes the saved run, so progress 1 and score 10 come back and the
		// next mode is the one not yet played.
		_manager.StartNewMatch(true);
		Assert.Equal(1, _manager.GetCurrentDifficulityProgress());
		Assert.Equal(10, _manager.GetCurrentScore());
		Assert.IsNotType(first.GetType(), _manager.GetNextSinglePlayermode());
	}

	[Fact]
	public void ASavedRunResumesWithTheModesStillToPlay()
	{
		FilePrefs prefs = _world.Prefs;
		prefs.SetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", 3);
		prefs.SetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", (int)SinglePlayerModeType.SuddenDeath);
		prefs.SetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", 2);

		_manager.CacheGameModeSetup();

		// SuddenDeath is already marked complete, so only OverPowered is left, and reading the
		// saved run does not change the difficulty.
		Assert.IsType<OverPowerSPGameMode>(_manager.GetNextSinglePlayermode());
		Assert.Equal(2, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));
	}

	[Fact]
	public void ClearingTheHardestLevelEndsTheRun()
	{
		FilePrefs prefs = _world.Prefs;
		// CacheGameModeSetup reads the hero back from this key, which the assertion right after it
		// shows.
		prefs.SetInt("SINGLE_PLAYER_MODE_CHARACTER", (int)CharacterID.walrus);
		prefs.SetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", (int)SinglePlayerModeType.OverPowered);
		prefs.SetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", _config.MaxDifficultyLevel);
		_manager.CacheGameModeSetup();
		Assert.Equal(CharacterID.walrus, _manager.GetCurrentHero());

		// OverPowered is the only mode in this level, so completing it clears the level at the top
		// difficulty.
		_manager.CompleteCurrentGameMode(5);

		// Once the run ends the hero resets to RANDOM, and the difficulty stays at the maximum
		// rather than rising past it.
		Assert.Equal(CharacterID.RANDOM, _manager.GetCurrentHero());
		Assert.Equal(_config.MaxDifficultyLevel, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));
	}

	[Fact]
	public void EachCpuColourIsCheckedAgainstTheFightersAlreadyDrawn()
	{
		// Hawk's two skins.
		CharacterColorInfo[] skins = { ScriptableObject.CreateInstance<CharacterColorInfo>(), ScriptableObject.CreateInstance<CharacterColorInfo>() };
		skins[0].storeID = 1011;
		skins[1].storeID = 1012;
		_world.Hero(CharacterID.hawk).colorVariations = skins;
		_world.Store();
		GameplayController gameplay = _world.Gameplay();
		_world.Menu.GetPlayerSetup(0).CharacterId = "walrus";
		// The match's randoms draw hawk, cat, hawk (the CPU heroes are cat, frog, walrus, hawk, drifter, wrestler).
		GameplayRandoms randoms = new GameplayRandoms();
		randoms.SetRandoms(new SyncedRandoms { genericRandoms = new[] { 0.55f, 0.05f, 0.55f } });
		// The CPU draws read the controller's private _randoms, so the fixed values must be placed
		// there before spawning.
		typeof(GameplayController).GetField("_randoms", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gameplay, randoms);

		// Calls the private SpawnEnemies with (3, 3) on a fresh mode. It fills menu slots 1 to 3
		// with CPU fighters.
		typeof(SinglePlayerGameMode).GetMethod("SpawnEnemies", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(int) }, null).Invoke(new OverPowerSPGameMode(), new object[] { 3, 3 });

		PlayerSetup firstHawk = _world.Menu.GetPlayerSetup(1);
		PlayerSetup secondHawk = _world.Menu.GetPlayerSetup(3);
		Assert.Equal("hawk", firstHawk.CharacterId);
		Assert.Equal("cat", _world.Menu.GetPlayerSetup(2).CharacterId);
		Assert.Equal("hawk", secondHawk.CharacterId);
		Assert.Equal(0, firstHawk.ColorIndex);
		// The second hawk must not reuse the colour already given to the first.
		Assert.NotEqual(firstHawk.ColorIndex, secondHawk.ColorIndex);
	}
}
