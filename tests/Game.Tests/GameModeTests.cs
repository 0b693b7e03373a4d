using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// What the boot leaves behind for menus and matches: the configs, the session's MenuSelections with
/// a main player whose prefs live in memory, and (for the fight and AI) an entry point and a level.
/// Dispose puts the static configs back and destroys what it made.
/// </summary>
sealed class MatchWorld : IDisposable
{
	readonly GlobalInfo _oldGlobal = EntryPoint.GLOBAL_CONFIG;
	readonly PreloadedConfig _oldPreloaded = EntryPoint.PRELOADED_CONFIG;
	readonly GameplayInfo _oldGameplay = GameplayController.GAMEPLAY_CONFIG;
	readonly DebugInfo _oldDebug = GameplayController.DEBUG;
	readonly List<GameObject> _made = new List<GameObject>();
	readonly List<Type> _singles = new List<Type>();
	EntryPoint _entry;

	public MatchWorld()
	{
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_PATH")))
		{
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
		}
		GameplayController.DEBUG = ScriptableObject.CreateInstance<DebugInfo>();
		GameplayController.GAMEPLAY_CONFIG = ScriptableObject.CreateInstance<GameplayInfo>();
		GameplayController.GAMEPLAY_CONFIG.hitOptions = new HitOptions();
		EntryPoint.PRELOADED_CONFIG = ScriptableObject.CreateInstance<PreloadedConfig>();

		GlobalInfo global = ScriptableObject.CreateInstance<GlobalInfo>();
		global.store = ScriptableObject.CreateInstance<StoreAllItems>();
		List<HeroInfo> heroes = new List<HeroInfo>();
		foreach (CharacterID id in Enum.GetValues(typeof(CharacterID)))
		{
			if (id != CharacterID.RANDOM)
			{
				HeroInfo hero = ScriptableObject.CreateInstance<HeroInfo>();
				hero.characterID = id;
				hero.arcadeModeStage = "Stage - Jungle";
				hero.storeID = 100 + (int)id;
				hero.colorVariations = new CharacterColorInfo[0];
				heroes.Add(hero);
			}
		}
		global.store.characters = heroes.ToArray();
		StageInfo stage = ScriptableObject.CreateInstance<StageInfo>();
		stage.level = "Stage - Jungle";
		stage.includedInBuild = true;
		global.store.levels = new[] { stage };
		// One default item of every other kind (avatar, KO effect, ...), as the store asset has.
		int storeID = 1;
		foreach (FieldInfo field in typeof(StoreAllItems).GetFields())
		{
			Array items = field.GetValue(global.store) as Array;
			if (items != null && items.Length == 0 && typeof(StoreItem).IsAssignableFrom(field.FieldType.GetElementType()))
			{
				StoreItem item = (StoreItem)ScriptableObject.CreateInstance(field.FieldType.GetElementType());
				item.storeID = storeID++;
				Array one = Array.CreateInstance(field.FieldType.GetElementType(), 1);
				one.SetValue(item, 0);
				field.SetValue(global.store, one);
			}
		}
		EntryPoint.GLOBAL_CONFIG = global;

		// The boot's LoadDataForPlayer ends with this player as the main one; its prefs and progress
		// start empty.
		Menu = Single<MenuSelections>();
		Menu.Initialize();
		Menu.GetPlayerSetup(0).Prefs.SetCustomPrefs(new Dictionary<string, object>());
		Menu.GetPlayerSetup(0).PlayerProgressHelper.SetCustomPlayerProgress(new PlayerProgressInfo());
		typeof(MenuSelections).GetField("_mainPlayerSetupIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Menu, 0);
		Menu.ClearPlayerSetups(false);
	}

	/// <summary>
	/// A fresh session singleton, as the scene or the first Instance call would make it.
	/// </summary>
	public T Single<T>() where T : Singleton<T>
	{
		foreach (T left in UnityEngine.Object.FindObjectsOfType<T>())
		{
			UnityEngine.Object.DestroyImmediate(left.gameObject);
		}
		T single = Make(typeof(T).Name).AddComponent<T>();
		Assert.Same(single, Singleton<T>.Instance);
		_singles.Add(typeof(Singleton<T>));
		return single;
	}

	public MenuSelections Menu { get; private set; }

	public FilePrefs Prefs
	{
		get { return Menu.MainPrefs; }
	}

	public HeroInfo Hero(CharacterID id)
	{
		return HeroInfo.GetHeroInfoByID(id);
	}

	/// <summary>
	/// An entry point (kept from starting its scene loads) and a level whose pathfinding searches
	/// the given grid, as a loaded stage has them.
	/// </summary>
	public Pathfinding Level(NavGrid grid)
	{
		Entry();
		GameObject level = Make("Level");
		Pathfinding pathfinding = level.AddComponent<Pathfinding>();
		pathfinding.grid = grid;
		level.AddComponent<LevelSetup>().pathfinding = pathfinding;
		// The level's first frame starts its pathfinding.
		EngineLoop.Step();
		return pathfinding;
	}

	/// <summary>
	/// The store as the boot initializes it from the config.
	/// </summary>
	public void Store()
	{
		Single<StoreManager>().Initialize(EntryPoint.GLOBAL_CONFIG.store);
	}

	/// <summary>
	/// The boot scene's entry point, kept from starting its scene loads.
	/// </summary>
	public EntryPoint Entry()
	{
		_entry = Make("EntryPoint").AddComponent<EntryPoint>();
		_entry.enabled = false;
		return _entry;
	}

	/// <summary>
	/// The boot scene's input, which controllers read their input references from: Rewired's
	/// manager (unless one already runs) and the game's input references.
	/// </summary>
	public void Input()
	{
		Entry();
		if (!Rewired.ReInput.isReady)
		{
			Make("Rewired").AddComponent<Rewired.InputManager>();
		}
		Make("Input").AddComponent<RewiredInputManager>();
	}

	/// <summary>
	/// The Gameplay scene's controller with its camera, kept from running frames of its own.
	/// </summary>
	public GameplayController Gameplay()
	{
		GameObject camera = Make("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
		GameplayController gameplay = Make("Gameplay").AddComponent<GameplayController>();
		gameplay.enabled = false;
		return gameplay;
	}

	public GameObject Make(string name)
	{
		GameObject go = new GameObject(name);
		_made.Add(go);
		return go;
	}

	public void Dispose()
	{
		if (_entry && EntryPoint.Instance == _entry && _entry.PathfindingThreadPoolInitialized)
		{
			_entry.PathfindingThreadPool.Dispose();
		}
		for (int i = _made.Count - 1; i >= 0; i--)
		{
			if (_made[i])
			{
				UnityEngine.Object.DestroyImmediate(_made[i]);
			}
		}
		// A destroyed singleton answers null until a new one wakes; the next user should get one
		// made on demand, as at start-up.
		foreach (Type single in _singles)
		{
			single.GetField("_isDestroying", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}
		ArcadeModeManager.PlayingArcadeModeInThisSession = false;
		EntryPoint.GLOBAL_CONFIG = _oldGlobal;
		EntryPoint.PRELOADED_CONFIG = _oldPreloaded;
		GameplayController.GAMEPLAY_CONFIG = _oldGameplay;
		GameplayController.DEBUG = _oldDebug;
	}
}

public class GameModeHandlerTests : IDisposable
{
	readonly MatchWorld _world = new MatchWorld();
	readonly GameModeHandler _handler;

	public GameModeHandlerTests()
	{
		_world.Gameplay();
		_handler = _world.Make("GameMode").AddComponent<GameModeHandler>();
	}

	public void Dispose()
	{
		_world.Dispose();
	}

	BaseGameMode Initialize(GameMode chosen)
	{
		_world.Menu.GameMode = chosen;
		_handler.StartCoroutine(_handler.Initialize());
		return _handler.CurrentGameMode;
	}

	[Fact]
	public void InitializePicksTheModeTheMenusChose()
	{
		Assert.IsType<ClassicGameMode>(Initialize(GameMode.Stock));
		Assert.IsType<TimedGameMode>(_handler.GetGameMode(GameMode.Timed));
		Assert.IsType<TimedStockGameMode>(_handler.GetGameMode(GameMode.TimedStock));
		Assert.IsType<PracticeGameMode>(_handler.GetGameMode(GameMode.Practice));
	}

	[Fact]
	public void AtTheEndEqualScoresShareAPlaceAndTheNextPlaceFollowsOn()
	{
		_world.Input();
		BaseGameMode mode = Initialize(GameMode.Stock);
		_world.Menu.Teams = false;

		int[] scores = { 5, 2, 5 };
		List<BrawlerCharacterController> fighters = new List<BrawlerCharacterController>();
		for (int i = 0; i < scores.Length; i++)
		{
			BrawlerCharacterController bcc = _world.Make("Player" + i).AddComponent<PlayerController>();
			bcc.Initialize(_handler.GetPlayer(i));
			mode.AddController(bcc);
			bcc.statistics.playerStats.gameScore = scores[i];
			fighters.Add(bcc);
		}

		// As GameModeHandler.EndGame does before the results show.
		mode.CalculateTeamScores();
		mode.CalculatePlacements(false);

		Assert.Equal(new[] { 50, 20, 50 }, fighters.Select(f => f.statistics.playerStats.teamScore));
		Assert.Equal(new byte[] { 1, 2, 1 }, fighters.Select(f => f.statistics.playerStats.placement));

		// A fighter who leaves mid-match takes its emptied team out of the placings.
		mode.RemoveController(fighters[1]);
		fighters[2].statistics.playerStats.gameScore = 3;
		mode.CalculateTeamScores();
		mode.CalculatePlacements(false);
		Assert.Equal(new byte[] { 1, 2 }, new[] { fighters[0], fighters[2] }.Select(f => f.statistics.playerStats.placement));
	}

	[Fact]
	public void PartyRoundSetsItsOwnRulesAndAnUnknownRoundGivesNoMode()
	{
		_world.Menu.GameMode = GameMode.Party;
		EntryPoint.PRELOADED_CONFIG.implementedPartyModes = PartyGameMode.SuddenDeath;
		_world.Menu.SetPartyModes(PartyGameMode.SuddenDeath, 1);

		Assert.IsType<SuddenDeathGameMode>(_handler.GetGameMode(GameMode.Party));
		Assert.Equal(1, _world.Menu.StockCount);
		Assert.Equal(60, _world.Menu.GameTimeSeconds);

		_world.Menu.SetPartyModes(PartyGameMode.GoldenBelt, 1);
		Assert.Equal(PartyGameMode.NONE, _world.Menu.CurrentPartyMode);
		Assert.Null(_handler.GetGameMode(GameMode.Party));
	}

	[Fact]
	public void AModeWhoseBundleIsMissingGoesBackToTheMenuOnceTheMatchHasLoaded()
	{
		EntryPoint entry = _world.Entry();
		PropertyInfo loading = typeof(EntryPoint).GetProperty("IsLoading");
		foreach (GameMode mode in new[] { GameMode.Tutorial, GameMode.PinataBreaker })
		{
			// The gameplay load runs the mode's set-up; neither FSM bundle is in this repo.
			loading.SetValue(entry, true);
			_world.Menu.GameMode = mode;
			_handler.StartCoroutine(_handler.Initialize());
			EngineLoop.Run(3);
			entry.StartCoroutine(entry.FinishedLoadingGameplay());

			// The main menu load has started.
			Assert.True(entry.IsLoading);
		}
	}

	[Fact]
	public void ArcadeTowersSwitchToDelayedSpawnsAndTheLastMatchToTheBoss()
	{
		ArcadeModeManager.PlayingArcadeModeInThisSession = true;
		FilePrefs prefs = _world.Prefs;

		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.EASY);
		prefs.SetInt("ARCADE_MODE_MATCH_INDEX", 3);
		Assert.IsType<TimedStockGameMode>(Initialize(GameMode.TimedStock));

		prefs.SetInt("ARCADE_MODE_MATCH_INDEX", ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[0] - 1);
		Assert.IsType<ArcadeFinalBattleGameMode>(Initialize(GameMode.TimedStock));

		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.MEDIUM);
		Assert.IsType<ArcadeDelaySpawnGameMode>(Initialize(GameMode.TimedStock));
		prefs.SetInt("ARCADE_MODE_MATCH_INDEX", ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[1] - 1);
		Assert.IsType<ArcadeFinalBattleGameMode>(Initialize(GameMode.TimedStock));

		// The hard tower has no boss fight.
		prefs.SetInt("ARCADE_MODE_TOWER", (int)ArcadeModeManager.Tower.HARD);
		prefs.SetInt("ARCADE_MODE_MATCH_INDEX", ArcadeModeManager.MAX_OPPONENTS_PER_TOWER[2] - 1);
		Assert.IsType<ArcadeDelaySpawnGameMode>(Initialize(GameMode.TimedStock));
	}
}
