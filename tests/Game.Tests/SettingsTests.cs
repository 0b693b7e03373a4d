using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// What the start leaves for the settings, input, replay and audio jobs: the storage thread, the
/// menu selections with a loaded main player (slot 0), optionally a running Rewired input manager.
/// Each test makes its own and destroys it.
/// </summary>
internal sealed class SaveWorld : IDisposable
{
	public readonly StorageHelper Storage;
	public readonly MenuSelections Menus;
	public readonly DebugInfo Debug;
	private readonly List<GameObject> _made = new List<GameObject>();
	private static bool _dataPathSet;

	public SaveWorld(bool withInput = false, bool keepPrefs = false)
	{
		// A folder of the test run's own, whatever the setting says outside (the engine reads it once).
		if (!_dataPathSet)
		{
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
			_dataPathSet = true;
		}
		if (!keepPrefs)
		{
			File.Delete(PrefsFile);
		}
		Debug = ScriptableObject.CreateInstance<DebugInfo>();
		GameplayController.DEBUG = Debug;
		PreloadedConfig config = ScriptableObject.CreateInstance<PreloadedConfig>();
		config.version = "1.1.0";
		config.implementedPartyModes = PartyGameMode.GoldenBelt | PartyGameMode.CoinCollect;
		EntryPoint.PRELOADED_CONFIG = config;

		// Singletons another test left behind would stand in for ours.
		RemoveAll<JoystickMapper>();
		RemoveAll<AudioManager>();
		RemoveAll<MenuSelections>();
		RemoveAll<StorageHelper>();
		RemoveAll<Rewired.InputManager>();

		Storage = Make<StorageHelper>("StorageHelper");
		Menus = Make<MenuSelections>("MenuSelections");
		if (withInput)
		{
			GameObject go = new GameObject("Rewired Input Manager");
			go.SetActive(false);
			Rewired.InputManager manager = go.AddComponent<Rewired.InputManager>();
			InputData.Fill(manager);
			_made.Add(go);
			go.SetActive(true);
			// Ours runs, not one left by another test.
			Assert.Equal(5, Rewired.ReInput.mapping.Actions.Count);
		}
	}

	public static string PrefsFile
	{
		// The game's own name for it (a Steam user's is their id).
		get { return Path.Combine(Application.persistentDataPath, new FilePrefs().GetFileName(0)); }
	}

	public PlayerSetup Main
	{
		get { return Menus.GetPlayerSetup(0); }
	}

	public T Make<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		_made.Add(go);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Reads the prefs file on the storage thread, as PlayerSetup.LoadDataForPlayer does.
	/// </summary>
	public void LoadPrefs(PlatformPlayerData data)
	{
		bool loaded = false;
		data.prefs.Load(data.localPlatformUId, () => loaded = true);
		Pump(() => loaded);
	}

	/// <summary>
	/// Loads slot 0's prefs and settings and makes it the main player, as the start does once its
	/// data is in (the setter's rest of the start-up, the entry point's player reset, is the start's own).
	/// </summary>
	public PlayerSetup LoadMainPlayer()
	{
		LoadPrefs(Main.platformData);
		if (Rewired.ReInput.isReady)
		{
			Main.LoadSettings();
		}
		else
		{
			Main.GameSettings = new GameSettings(Main.platformData);
		}
		typeof(MenuSelections).GetField("_mainPlayerSetupIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Menus, 0);
		return Main;
	}

	/// <summary>
	/// Saves the prefs through the storage queue and waits for the file.
	/// </summary>
	public void SavePrefs(PlatformPlayerData data)
	{
		// A save already queued under the same name would take this one's place.
		WaitForWrites();
		bool saved = false;
		data.SavePrefs(true, () => saved = true);
		Pump(() => saved);
	}

	public void WaitForWrites()
	{
		Pump(() => !Storage.WritingOperationPresent);
	}

	public static void Pump(Func<bool> until)
	{
		for (int i = 0; i < 3000 && !until(); i++)
		{
			EngineLoop.Step();
			Thread.Sleep(1);
		}
		Assert.True(until(), "timed out");
	}

	public void Dispose()
	{
		// A write still queued would land in the next test's files.
		WaitForWrites();
		for (int i = _made.Count - 1; i >= 0; i--)
		{
			UnityEngine.Object.DestroyImmediate(_made[i]);
		}
		UnityEngine.Object.DestroyImmediate(Debug);
		// A destroyed singleton answers null until a new one wakes; the next test starts as the
		// program does, with none made yet.
		Forget<StorageHelper>();
		Forget<MenuSelections>();
		Forget<JoystickMapper>();
		Forget<AudioManager>();
		Forget<OnlineHelper>();
	}

	private static void Forget<T>() where T : MonoBehaviour
	{
		typeof(Singleton<T>).GetField("_isDestroying", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	private static void RemoveAll<T>() where T : Component
	{
		foreach (T leftover in UnityEngine.Object.FindObjectsOfType<T>())
		{
			UnityEngine.Object.DestroyImmediate(leftover.gameObject);
		}
	}
}

public class SettingsTests
{
	[Fact]
	public void ChangedSettingsAreSavedEncryptedAndReadBackOnTheNextStart()
	{
		using (SaveWorld world = new SaveWorld())
		{
			PlayerSetup main = world.LoadMainPlayer();
			// First run: the defaults are in the prefs.
			Assert.Equal(0, main.Prefs.GetInt("FIRST_RUN", 1));
			Assert.Equal(70f, main.Prefs.GetFloat("SETTINGS_AUDIO_sfxVolume", -1f));

			// The audio tab's slider, then the settings view closing.
			AudioSettings audio = GameSettings.CurrentSettings.AudioSettings;
			audio.masterVolume = 40f;
			audio.MarkedChanged(true);
			GraphicsSettings graphics = GameSettings.CurrentSettings.GraphicsSettings;
			graphics.advancedGraphicsSettings.shadowQuality = GraphicsSettings.ShadowQuality.Ultra;
			GameSettings.CurrentSettings.GraphicsSettings = graphics;
			world.SavePrefs(main.platformData);

			byte[] file = File.ReadAllBytes(SaveWorld.PrefsFile);
			Assert.DoesNotContain("SETTINGS_AUDIO", Encoding.UTF8.GetString(file));

			PlatformPlayerData next = new PlatformPlayerData(0);
			world.LoadPrefs(next);
			GameSettings loaded = new GameSettings(next);
			Assert.Equal(40f, loaded.AudioSettings.masterVolume);
			Assert.Equal(70f, loaded.AudioSettings.musicVolume);
			Assert.Equal(GraphicsSettings.ShadowQuality.Ultra, loaded.GraphicsSettings.advancedGraphicsSettings.shadowQuality);
		}
	}

	[Fact]
	public void APrefsFileThatDoesNotOpenGivesAFreshFirstRun()
	{
		using (SaveWorld world = new SaveWorld())
		{
			world.Debug.customEncryptionKey = "first-key";
			PlayerSetup main = world.LoadMainPlayer();
			GameSettings.CurrentSettings.AudioSettings.masterVolume = 10f;
			GameSettings.CurrentSettings.AudioSettings.MarkedChanged(true);
			world.SavePrefs(main.platformData);
			byte[] file = File.ReadAllBytes(SaveWorld.PrefsFile);

			// Read with another key: nothing of the file is taken, the settings start over (and
			// their first-run save replaces the file).
			world.Debug.customEncryptionKey = "other-key";
			PlatformPlayerData other = new PlatformPlayerData(0);
			world.LoadPrefs(other);
			Assert.Equal(1, other.prefs.GetInt("FIRST_RUN", 1));
			Assert.Equal(100f, new GameSettings(other).AudioSettings.masterVolume);
			world.WaitForWrites();

			// A file cut short is not read either.
			world.Debug.customEncryptionKey = "first-key";
			File.WriteAllBytes(SaveWorld.PrefsFile, new ArraySegment<byte>(file, 0, file.Length - 5).ToArray());
			PlatformPlayerData cut = new PlatformPlayerData(0);
			world.LoadPrefs(cut);
			Assert.Equal(1, cut.prefs.GetInt("FIRST_RUN", 1));

			// The right key still opens an intact file.
			File.WriteAllBytes(SaveWorld.PrefsFile, file);
			PlatformPlayerData same = new PlatformPlayerData(0);
			world.LoadPrefs(same);
			Assert.Equal(10f, new GameSettings(same).AudioSettings.masterVolume);
		}
	}

	[Fact]
	public void StoredValuesAreReadByTheFieldsTypeAndOutOfRangeEnumsFallBack()
	{
		using (SaveWorld world = new SaveWorld())
		{
			world.Debug.encryptLocalProgress = false;
			PlatformPlayerData data = new PlatformPlayerData(0);
			data.prefs.SetCustomPrefs(new Dictionary<string, object>
			{
				{ "FIRST_RUN", 0 },
				{ "SETTINGS_GRAPHICS_graphicsQuality", 9 },
				{ "SETTINGS_GRAPHICS_advancedGraphicsSettings_shadowQuality", 7 },
				{ "SETTINGS_GRAPHICS_advancedGraphicsSettings_antialiasingQuality", 1 },
				{ "SETTINGS_CONTROL_vibrateControllers", 0 },
				{ "SETTINGS_GAMEPLAY_cpuDifficulty", 3 },
				{ "SETTINGS_AUDIO_musicVolume", 25.5f },
				{ "SETTINGS_GAMEMODE_partyModes", (int)PartyGameMode.SuddenDeath },
			});
			data.SavePrefs(false);
			// Unencrypted, the file is the JSON itself.
			Assert.Contains("SETTINGS_GAMEPLAY_cpuDifficulty", File.ReadAllText(SaveWorld.PrefsFile));

			PlatformPlayerData next = new PlatformPlayerData(0);
			world.LoadPrefs(next);
			GameSettings settings = new GameSettings(next);
			// No member 9 and no default value: the first member after 0.
			Assert.Equal(GraphicsSettings.GraphicsQuality.Medium, settings.GraphicsSettings.graphicsQuality);
			// No member 7: the field's default value.
			Assert.Equal(GraphicsSettings.ShadowQuality.High, settings.GraphicsSettings.advancedGraphicsSettings.shadowQuality);
			Assert.Equal(GraphicsSettings.AntialiasingQuality._2x, settings.GraphicsSettings.advancedGraphicsSettings.antialiasingQuality);
			Assert.False(settings.ControlSettings.vibrateControllers);
			Assert.Equal(3, settings.GameplaySettings.cpuDifficulty);
			Assert.Equal(25.5f, settings.AudioSettings.musicVolume);
			// Missing keys take the default value.
			Assert.Equal(70f, settings.AudioSettings.voiceVolume);
			Assert.True(settings.GameplaySettings.playerName);
			// Party modes are cut to the implemented ones, and none left means all of them.
			Assert.Equal((int)(PartyGameMode.GoldenBelt | PartyGameMode.CoinCollect), settings.GameModeSettings.partyModes);
		}
	}

	[Fact]
	public void GraphicsPresetsReachTheQualitySettingsAndOnlyApplyFieldsAskForApply()
	{
		using (SaveWorld world = new SaveWorld())
		{
			world.LoadMainPlayer();
			GraphicsSettings graphics = GameSettings.CurrentSettings.GraphicsSettings;
			// The video tab keeps a copy to revert to.
			GraphicsSettings old = graphics.DeepCopy();
			Assert.False(graphics.NeedsApplyChanged(old));

			graphics.displayFramerate = !graphics.displayFramerate;
			Assert.False(graphics.NeedsApplyChanged(old));

			graphics.graphicsQuality = GraphicsSettings.GraphicsQuality.Ultra;
			graphics.UpdateAdvancedSettings();
			Assert.True(graphics.NeedsApplyChanged(old));
			graphics.ApplySettings();
			Assert.Equal(8, QualitySettings.antiAliasing);
			Assert.Equal(4, QualitySettings.shadowCascades);
			Assert.Equal(ShadowResolution.VeryHigh, QualitySettings.shadowResolution);
			Assert.Equal(3, QualitySettings.GetQualityLevel());

			// Custom keeps the player's own advanced values.
			graphics.advancedGraphicsSettings.antialiasingQuality = GraphicsSettings.AntialiasingQuality.Off;
			graphics.graphicsQuality = GraphicsSettings.GraphicsQuality.Custom;
			graphics.UpdateAdvancedSettings();
			graphics.ApplySettings();
			Assert.Equal(0, QualitySettings.antiAliasing);

			// Ultra again from its preset, which the edit above did not change.
			graphics.graphicsQuality = GraphicsSettings.GraphicsQuality.Ultra;
			graphics.UpdateAdvancedSettings();
			Assert.Equal(GraphicsSettings.AntialiasingQuality._8x, graphics.advancedGraphicsSettings.antialiasingQuality);
		}
	}

	[Fact]
	public void AVideoChangeRevertedInTheTabIsNotSavedLater()
	{
		using (SaveWorld world = new SaveWorld())
		{
			PlayerSetup main = world.LoadMainPlayer();
			world.WaitForWrites();
			GameObject root = new GameObject("Video tab");
			try
			{
				// The tab as the settings scene holds it: a toggle per option, a slider for the cap.
				TabViewSettingsVideo tab = root.AddComponent<TabViewSettingsVideo>();
				foreach (FieldInfo field in typeof(TabViewSettingsVideo).GetFields())
				{
					GameObject child = new GameObject(field.Name);
					child.transform.SetParent(root.transform, false);
					if (field.FieldType == typeof(UIOptionsButton))
					{
						UIOptionsButton toggle = child.AddComponent<UIOptionsButton>();
						toggle.options = new List<string> { "Off", "On" };
						field.SetValue(tab, toggle);
					}
					else if (field.FieldType == typeof(UISelectableSlider))
					{
						child.AddComponent<UISlider>();
						field.SetValue(tab, child.AddComponent<UISelectableSlider>());
					}
				}
				tab.Init(null);
				tab.Show();

				// Shadows changed, applied, then reverted (the countdown ran out).
				GraphicsSettings.ShadowQuality saved = GameSettings.CurrentSettings.GraphicsSettings.advancedGraphicsSettings.shadowQuality;
				tab.toggleShadowQuality.SetCurrentOption(saved == GraphicsSettings.ShadowQuality.Low ? 3 : 0);
				Assert.True(tab.NeedsApplyChanged());
				tab.ApplyChanges();
				tab.RevertChanges();
				Assert.Equal(saved, GameSettings.CurrentSettings.GraphicsSettings.advancedGraphicsSettings.shadowQuality);

				// A later change is kept, and the tab saves it.
				tab.toggleDisplayFramerate.SetCurrentOption(1);
				tab.SaveChanges();
				Assert.Equal(1, main.Prefs.GetInt("SETTINGS_GRAPHICS_displayFramerate", 0));
				Assert.Equal((int)saved, main.Prefs.GetInt("SETTINGS_GRAPHICS_advancedGraphicsSettings_shadowQuality", -1));
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(root);
			}
		}
	}
}
