/*
 * Starts the game once through StartedGame.EnsureStarted and checks what start-up leaves behind:
 * its singletons, the loaded configs and the default stage, Rewired input and its keyboard maps,
 * the store's item count, the multiplayer objects and the main player's data and prefs. The last
 * step waits for the prefs file to be written.
 */
using System.IO;
using System.Linq;
using Brawlout.Multiplayer;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheStartRunsTheStartUpThroughToTheMainMenuLoad()
	{
		StartedGame.EnsureStarted();

		Assert.NotNull(PlatformHelper.Instance);
		Assert.NotNull(EntryPoint.Instance);
		Assert.NotNull(EntryPoint.Instance.punchIntro);
		Assert.Equal("1.1.0", EntryPoint.PRELOADED_CONFIG.version);
		Assert.NotNull(GameplayController.DEBUG);
		Assert.NotNull(GameplayController.GAMEPLAY_CONFIG);
		Assert.Equal("Stage - Jungle", MenuSelections.Instance.CurrentLevel.level);

		// Rewired has to report ready before its map categories and the system player's maps can
		// be looked up.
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

		StoreAllItems store = EntryPoint.GLOBAL_CONFIG.store;
		// Each character counts once for itself and once per colour variation; two characters with
		// three variations each give 8, and the levels, avatars, emojis and three effect lists are
		// added to that.
		Assert.Equal(store.characters.Sum(hero => 1 + hero.colorVariations.Length) + store.levels.Length + store.avatarIcons.Length + store.tauntEmojis.Length
			+ store.effectsKnockbackFlyTrails.Length + store.effectsKO.Length + store.effectsSuperKnockback.Length, StoreManager.Instance.AllItems.Count);
		Assert.NotNull(MultiplayerTransport.Instance);
		Assert.NotNull(MultiplayerSession.Instance);
		Assert.Equal(new[] { "RankedGlobalS2", "TopWins", "TopWinsMonth" }, OnlineHelper.Instance.loadLeaderboards);

		PlayerSetup mainPlayer = MenuSelections.Instance.MainPlayerSetup;
		Assert.NotNull(mainPlayer);
		Assert.True(mainPlayer.AllDataLoaded);
		Assert.NotNull(GameSettings.CurrentSettings);
		// The default of 1 is returned only when the key is absent, so 0 shows the first run was
		// recorded.
		Assert.Equal(0, MenuSelections.Instance.MainPrefs.GetInt("FIRST_RUN", 1));

		// The first run's prefs are saved by the storage thread.
		string prefsFile = Path.Combine(Application.persistentDataPath, MenuSelections.Instance.MainPrefs.GetFileName(0));
		// The file must exist and be non-empty, so the test waits until the write has actually
		// reached the disk.
		StartedGame.RunUntil(() => File.Exists(prefsFile) && new FileInfo(prefsFile).Length > 0);
	}
}
