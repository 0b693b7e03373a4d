using System;
using System.IO;
using System.Threading;
using Brawlout.Multiplayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartRunsTheStartUpThroughToTheMainMenuLoad()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N")));
		Program.Boot();

		// Frames with a little real time in each, so that the game's storage thread reads and writes as it would.
		for (int frame = 0; frame < 600 && !(SceneManager.sceneCount == 1 && SceneManager.GetSceneAt(0).name == "MainMenu"); frame++)
		{
			EngineLoop.Step();
			Thread.Sleep(5);
		}
		Assert.Equal("MainMenu", SceneManager.GetSceneAt(0).name);

		Assert.NotNull(PlatformHelper.Instance);
		Assert.NotNull(EntryPoint.Instance);
		Assert.NotNull(EntryPoint.Instance.punchIntro);
		Assert.Equal("1.1.0", EntryPoint.PRELOADED_CONFIG.version);
		Assert.NotNull(GameplayController.DEBUG);
		Assert.NotNull(GameplayController.GAMEPLAY_CONFIG);
		Assert.Equal("Stage - Jungle", MenuSelections.Instance.CurrentLevel.level);

		Assert.True(Rewired.ReInput.isReady);
		Assert.NotNull(Rewired.ReInput.mapping.GetMapCategory("CharacterController"));
		Assert.NotNull(RewiredInputManager.Instance);
		Assert.True(RewiredInputManager.Instance.Initialized);
		// The main player's keyboard layouts, loaded from the input manager's default maps.
		foreach (string layout in new[] { "Player1", "Player2" })
		{
			Assert.NotNull(Rewired.ReInput.players.SystemPlayer.controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, "CharacterController", layout));
			Assert.NotNull(Rewired.ReInput.players.SystemPlayer.controllers.maps.GetMap(Rewired.ControllerType.Keyboard, 0, "MenuController", layout));
		}

		Assert.Equal(EntryPoint.GLOBAL_CONFIG.store.characters.Length + EntryPoint.GLOBAL_CONFIG.store.levels.Length, StoreManager.Instance.AllItems.Count);
		Assert.NotNull(MultiplayerTransport.Instance);
		Assert.NotNull(MultiplayerSession.Instance);

		PlayerSetup mainPlayer = MenuSelections.Instance.MainPlayerSetup;
		Assert.NotNull(mainPlayer);
		Assert.True(mainPlayer.AllDataLoaded);
		Assert.NotNull(GameSettings.CurrentSettings);
		Assert.Equal(0, MenuSelections.Instance.MainPrefs.GetInt("FIRST_RUN", 1));

		// The first run's prefs are saved by the storage thread.
		string prefsFile = Path.Combine(Application.persistentDataPath, MenuSelections.Instance.MainPrefs.GetFileName(0));
		for (int frame = 0; frame < 600 && !File.Exists(prefsFile); frame++)
		{
			EngineLoop.Step();
			Thread.Sleep(5);
		}
		Assert.True(File.Exists(prefsFile), prefsFile);
		Assert.True(new FileInfo(prefsFile).Length > 0);
	}
}
