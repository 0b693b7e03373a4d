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
		typeof(SinglePlayerManager).GetField("_config", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_manager, _config);
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	static Type ModeClass(SinglePlayerModeType mode)
	{
		return mode == SinglePlayerModeType.SuddenDeath ? typeof(SuddenDeathSPGameMode) : typeof(OverPowerSPGameMode);
	}

	[Fact]
	public void ARunPlaysEachModeOnceThenMovesToTheNextDifficulty()
	{
		_manager.SaveInitialProgressSetup();
		FilePrefs prefs = _world.Prefs;
		Assert.Equal(3, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", -1));
		Assert.Equal(0, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", -1));
		Assert.Equal(1, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));

		_manager.CacheGameModeSetup();
		BaseGameMode firstMode = _manager.GetNextSinglePlayermode();
		SinglePlayerModeType first = firstMode is SuddenDeathSPGameMode ? SinglePlayerModeType.SuddenDeath : SinglePlayerModeType.OverPowered;
		Assert.IsType(ModeClass(first), firstMode);

		_manager.CompleteCurrentGameMode(30);
		Assert.Equal((int)first, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", -1));
		Assert.Equal(1, _manager.GetCurrentDifficulityProgress());
		Assert.Equal(2, _manager.GetTotalStagesOnLeve());
		Assert.IsType(ModeClass((SinglePlayerModeType.SuddenDeath | SinglePlayerModeType.OverPowered) ^ first), _manager.GetNextSinglePlayermode());

		_manager.CompleteCurrentGameMode(12);
		Assert.Equal(42, _manager.GetCurrentScore());
		Assert.Equal(0, prefs.GetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_PROGRESS", -1));
		Assert.Equal(2, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));
	}

	[Fact]
	public void ANewRunLoadsItsFirstModeAndKeepsItsHeroApartFromTheArcadeRun()
	{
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
		Assert.False(ArcadeModeManager.ArcadeModeInProgressBetweenMultipleGameSessions());

		// Each mode plays for its own time.
		GameModeHandler handler = _world.Make("GameMode").AddComponent<GameModeHandler>();
		handler.StartCoroutine(new OverPowerSPGameMode().Initialize());
		Assert.Equal(45, _world.Menu.GameTimeSeconds);

		// The run resumes where it was left.
		_manager.CompleteCurrentGameMode(10);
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

		Assert.IsType<OverPowerSPGameMode>(_manager.GetNextSinglePlayermode());
		Assert.Equal(2, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));
	}

	[Fact]
	public void ClearingTheHardestLevelEndsTheRun()
	{
		FilePrefs prefs = _world.Prefs;
		prefs.SetInt("SINGLE_PLAYER_MODE_CHARACTER", (int)CharacterID.walrus);
		prefs.SetInt("SINGLE_PLAYER_MODE_CURRENT_LEVEL_SETUP", (int)SinglePlayerModeType.OverPowered);
		prefs.SetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", _config.MaxDifficultyLevel);
		_manager.CacheGameModeSetup();
		Assert.Equal(CharacterID.walrus, _manager.GetCurrentHero());

		_manager.CompleteCurrentGameMode(5);

		Assert.Equal(CharacterID.RANDOM, _manager.GetCurrentHero());
		Assert.Equal(_config.MaxDifficultyLevel, prefs.GetInt("SINGLE_PLAYER_MODE_DIFFICULTY_LEVEL", -1));
	}
}
