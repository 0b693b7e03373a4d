// The start: does the Unity player's part (the boot and AlwaysLoaded scenes' objects, the frame loop).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Creates the boot scene's objects, and AlwaysLoaded's when the game loads that scene, then runs frames until
/// Application.Quit or the frame count given as the first argument.
/// </summary>
public static class Program
{
	public const string BootScene = "Boot";

	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 0;
		bool quit = false;
		Application.quitting += () => quit = true;
		Boot();
		// Frames are paced in real time, as the player paces them, so the game's own threads (storage, network) keep up.
		Stopwatch clock = Stopwatch.StartNew();
		double due = 0;
		for (int frame = 0; !quit && (frames <= 0 || frame < frames); frame++)
		{
			EngineLoop.Run(1);
			due += Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate : 1.0 / 60;
			int wait = (int)((due - clock.Elapsed.TotalSeconds) * 1000);
			if (wait > 0)
			{
				Thread.Sleep(wait);
			}
		}
		if (!quit)
		{
			LogStartUp();
			Application.Quit();
			EngineLoop.Run(0);
		}
		Debug.Log("Saved in " + Application.persistentDataPath + ": " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(Application.persistentDataPath), Path.GetFileName)));
		// The player's process ends with its last frame, whatever threads the game left running.
		Environment.Exit(0);
		return 0;
	}

	/// <summary>
	/// Registers what the boot and AlwaysLoaded scenes hold and loads the boot scene, which comes up with the next frame.
	/// </summary>
	public static void Boot()
	{
		SceneManager.RegisterSceneContent(BootScene, CreateBootScene);
		SceneManager.RegisterSceneContent("AlwaysLoaded", CreateAlwaysLoadedScene);
		SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene '" + scene.name + "' loaded (" + mode + ") at frame " + Time.frameCount);
		SceneManager.LoadScene(BootScene);
	}

	// PlatformHelper with its two configs, and the first splash screen with the punch intro it hands to EntryPoint.
	private static void CreateBootScene(Scene scene)
	{
		PacoPunchIntro punchIntro = new GameObject("PacoPunchIntro").AddComponent<PacoPunchIntro>();
		punchIntro.PacoPunchAnimator = punchIntro.gameObject.AddComponent<Animator>();
		punchIntro.gameObject.SetActive(false);

		FirstSplashScreen splash = new GameObject("FirstSplashScreen").AddComponent<FirstSplashScreen>();
		splash.punchIntro = punchIntro;
		splash.logoObject = Child(splash.gameObject, "Logo");
		splash.loadingScreenProgressBar = Child(splash.gameObject, "ProgressBar");
		splash.progressbar = splash.loadingScreenProgressBar.AddComponent<UISlider>();
		splash.loadingScreenProgressBar.SetActive(false);

		PlatformHelper platform = new GameObject("PlatformHelper").AddComponent<PlatformHelper>();
		platform.Debug_Config = ReadBootConfig<DebugInfo>("Debug_Config");
		platform.Preloaded_Config = ReadBootConfig<PreloadedConfig>("Preloaded_Config");
		platform.splashScreen = splash;
	}

	// EntryPoint with its loading screen and the prefab of the Rewired input manager, the AudioManager with its mixer, and
	// OnlineHelper with the leaderboards that the views ask for (LeaderboardRankedView's and TopWinsLeaderboardType's names).
	private static void CreateAlwaysLoadedScene(Scene scene)
	{
		AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		audio.audioMixer = new UnityEngine.Audio.AudioMixer { name = "Master" };
		audio.voiceMixerGroup = new UnityEngine.Audio.AudioMixerGroup { name = "Voice", audioMixer = audio.audioMixer };
		audio.defaultSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { name = "Default", audioMixer = audio.audioMixer };
		audio.pausedSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { name = "Paused", audioMixer = audio.audioMixer };
		audio.soundtrackAudioSource = Child(audio.gameObject, "Soundtrack").AddComponent<AudioSource>();
		audio.soundtrackAudioSource.loop = true;
		audio.announcersAudioSource = Child(audio.gameObject, "Announcers").AddComponent<AudioSource>();

		EntryPoint entryPoint = new GameObject("EntryPoint").AddComponent<EntryPoint>();
		entryPoint.rewiredPrefab = CreateRewiredPrefab();

		GameObject loadingScreen = Child(entryPoint.gameObject, "LoadingScreen");
		entryPoint.loadingScreenParent = loadingScreen;
		entryPoint.loadingScreenTexture = Child(loadingScreen, "Background").AddComponent<UITexture>();
		entryPoint.loadingText = Child(loadingScreen, "LoadingText").AddComponent<UILabel>();
		entryPoint.loadingAnimationObj = Child(loadingScreen, "LoadingAnimation");
		LoadingscreenInfo info = Child(loadingScreen, "PartyInfo").AddComponent<LoadingscreenInfo>();
		info.title = Child(info.gameObject, "Title").AddComponent<UILabel>();
		info.description_1 = Child(info.gameObject, "Description1").AddComponent<UILabel>();
		info.description_2 = Child(info.gameObject, "Description2").AddComponent<UILabel>();
		info.footer = Child(info.gameObject, "Footer").AddComponent<UILabel>();
		info.gameModeTexture = Child(info.gameObject, "GameModeTexture").AddComponent<UITexture>();
		entryPoint.loadingscreenInfo = info;
		loadingScreen.SetActive(false);

		OnlineHelper online = new GameObject("OnlineHelper").AddComponent<OnlineHelper>();
		online.loadLeaderboards = new[] { "RankedGlobalS2", TopWinsLeaderboardType.TopWins.ToString(), TopWinsLeaderboardType.TopWinsMonth.ToString() };
	}

	// Rewired's input manager filled with the game's input data (assets/rewired), and the game's RewiredInputManager.
	private static GameObject CreateRewiredPrefab()
	{
		GameObject prefab = EngineLoop.CreatePrefab("Rewired Input Manager");
		Rewired.InputManager inputManager = prefab.AddComponent<Rewired.InputManager>();
		string folder = Path.Combine(Application.dataPath, "rewired");
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(folder, "InputManager.json")), inputManager);
		string[] maps = Directory.GetFiles(Path.Combine(folder, "maps"), "*.xml");
		Array.Sort(maps, StringComparer.Ordinal);
		foreach (string map in maps)
		{
			inputManager.defaultMaps.Add(File.ReadAllText(map));
		}
		prefab.AddComponent<RewiredInputManager>();
		return prefab;
	}

	// What the start-up has set going, for the log.
	private static void LogStartUp()
	{
		StoreManager store = UnityEngine.Object.FindObjectOfType<StoreManager>();
		Debug.Log("Start-up: configs " + (EntryPoint.GLOBAL_CONFIG != null ? "Global_Config" : "no Global_Config")
			+ (store != null && store.AllItems != null ? " (store of " + store.AllItems.Count + " items)" : "")
			+ (GameplayController.GAMEPLAY_CONFIG != null ? ", Gameplay_Config" : ", no Gameplay_Config")
			+ "; Rewired " + (Rewired.ReInput.isReady ? Rewired.ReInput.mapping.Actions.Count + " actions" : "not running"));
		string running = "";
		foreach (Type type in new[] { typeof(PlatformHelper), typeof(EntryPoint), typeof(MenuSelections), typeof(AudioManager), typeof(RewiredInputManager), typeof(JoystickMapper), typeof(StoreManager), typeof(OnlineHelper), typeof(Brawlout.Multiplayer.MultiplayerTransport), typeof(Brawlout.Multiplayer.MultiplayerSession), typeof(StorageHelper) })
		{
			running += (UnityEngine.Object.FindObjectOfType(type) != null ? " " : " no ") + type.Name + ",";
		}
		Debug.Log("Start-up:" + running.TrimEnd(','));
		MenuSelections selections = UnityEngine.Object.FindObjectOfType<MenuSelections>();
		PlayerSetup mainPlayer = selections != null ? selections.MainPlayerSetup : null;
		Debug.Log("Start-up: " + (mainPlayer != null ? "main player '" + mainPlayer.PlayerName + "' (" + mainPlayer.OnlinePlayerID + "), settings " + (GameSettings.CurrentSettings != null ? "loaded" : "not loaded") + " from prefs " + mainPlayer.Prefs.GetFileName(0) : "no main player"));
		Debug.Log("Start-up: online service " + (BeldeTec.Core.BeldeTecApi.Platform == null ? "not started (terms not accepted yet)"
			: BeldeTec.Core.BeldeTecApi.IsAvailable ? "signed in at " + BeldeTec.Core.BeldeTecApi.Platform.ServiceUrl + (mainPlayer != null && mainPlayer.platformData.IsLoadingOnlineProgressFor == null ? ", progress load answered" : "")
			: "not signed in" + (BeldeTec.Core.BeldeTecApi.AuthenticationError ? ": " + BeldeTec.Core.BeldeTecApi.LastServerError : "")));
		OnlineHelper onlineHelper = UnityEngine.Object.FindObjectOfType<OnlineHelper>();
		Debug.Log("Start-up: leaderboards " + (onlineHelper != null && onlineHelper.loadLeaderboards != null ? string.Join(", ", onlineHelper.loadLeaderboards) : "none named")
			+ (onlineHelper != null && onlineHelper.LeaderboardsLoaded && Steamworks.SteamUser.BLoggedOn() ? " loaded" : " not loaded"));
		string scenes = "";
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			scenes += " " + SceneManager.GetSceneAt(i).name;
		}
		Debug.Log("Start-up: scenes" + scenes);
	}

	private static T ReadBootConfig<T>(string name) where T : ScriptableObject
	{
		T config = ScriptableObject.CreateInstance<T>();
		config.name = name;
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Application.dataPath, "boot", name + ".json")), config);
		return config;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
