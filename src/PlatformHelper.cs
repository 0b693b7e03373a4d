/*
 * Startup bootstrap kept as a single instance, where Awake destroys any later copy. The first
 * instance waits a frame and keeps its GameObject across scene loads. It then adds and initializes
 * a SteamManager and publishes its preloaded and debug configs to EntryPoint and
 * GameplayController. Next it loads the asset bundle manifest and additively loads the
 * AlwaysLoaded scene from bundles, polling each frame. Only after that does it hand the splash
 * screen to EntryPoint.
 */
using System.Collections;
using UnityEngine;
using AssetBundles;

public class PlatformHelper : MonoBehaviour {

	#region FIELDS

	private static PlatformHelper _instance;

	public DebugInfo Debug_Config;
	public PreloadedConfig Preloaded_Config;

	public FirstSplashScreen splashScreen;

	#endregion
	#region UNITY EVENTS

    void Awake () {
		if (_instance) {
			gameObject.SetActive (false);
			Destroy (gameObject);
			return;
		}
        _instance = this;
		StartCoroutine(InitializePlatform());
    }
    #endregion

    IEnumerator InitializePlatform()
    {   
        yield return null;

        DontDestroyOnLoad(gameObject);

        SteamManager steamManager = gameObject.AddComponent<SteamManager>();
        steamManager.Initialize();

        EntryPoint.PRELOADED_CONFIG = Preloaded_Config;
        GameplayController.DEBUG = Debug_Config;

        yield return null;

        // First Load AssetBundleManifest.
        yield return StartCoroutine(AssetBundleLoader.Instance.Initialize());
        
        AssetBundleLoadOperation op = AssetBundleLoader.Instance.LoadSceneAsync("AlwaysLoaded", UnityEngine.SceneManagement.LoadSceneMode.Additive, true);
        while (!op.IsDone())
        {
            yield return null;
        }
        
        EntryPoint.Instance.SetFirstSplashScreenAndPunchIntro(splashScreen);
    }
    
	public static void LOG(string message)
	{
		Debug.Log(message);
	}

	public static PlatformHelper Instance
	{
		get
		{
			return _instance;
		}
	}
}
