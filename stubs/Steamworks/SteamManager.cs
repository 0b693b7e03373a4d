// Stand-in for the SteamManager script that ships with Steamworks.NET: starts the Steam stand-in and runs its callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	private static SteamManager _instance;
	private static bool _initialized;

	public static bool Initialized
	{
		get { return _initialized; }
	}

	public void Initialize()
	{
		if (_initialized)
		{
			return;
		}
		_instance = this;
		_initialized = SteamAPI.Init();
	}

	private void Update()
	{
		if (_initialized && _instance == this)
		{
			SteamAPI.RunCallbacks();
		}
	}

	private void OnDestroy()
	{
		if (_instance != this)
		{
			return;
		}
		_instance = null;
		if (_initialized)
		{
			_initialized = false;
			SteamAPI.Shutdown();
		}
	}
}
