// The start: does the Unity player's part. It creates the boot scene's objects, and AlwaysLoaded's when the game loads
// that scene, then runs frames until Application.Quit or the frame count given as the first argument.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public const string BootScene = "Boot";

	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 0;
		Boot();
		if (frames > 0)
		{
			EngineLoop.Run(frames);
		}
		else
		{
			EngineLoop.Run();
		}
		return 0;
	}

	/// <summary>
	/// Registers what the boot and AlwaysLoaded scenes hold and loads the boot scene, which comes up with the next frame.
	/// </summary>
	public static void Boot()
	{
		SceneManager.RegisterSceneContent(BootScene, CreateBootScene);
		SceneManager.RegisterSceneContent("AlwaysLoaded", CreateAlwaysLoadedScene);
		SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene '" + scene.name + "' loaded (" + mode + ")");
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

	// EntryPoint with its loading screen and the prefab of the Rewired input manager.
	private static void CreateAlwaysLoadedScene(Scene scene)
	{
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
