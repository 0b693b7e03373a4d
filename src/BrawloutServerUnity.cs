/*
 * Gives the backend client platform and session details, plus a way back onto Unity's main thread.
 * UpdateFields takes a snapshot into private fields that the interface properties only read. It
 * must run before the client reads them; until then those properties return null or false, and
 * they keep the old values until it is called again. ExecuteOnMainThread may be called from any
 * thread and only queues the action, while Update, running each frame on the main thread, drains
 * the queue.
 */
using System;
using System.Collections.Generic;
using BeldeTec.Core;
using UnityEngine;

/// <summary>
/// The game's side of the backend client: takes the service URL from the GAME_SERVICE_URL
/// setting (loopback by default), the sign-in details from the game's state, and runs the
/// actions the client hands back to the main thread.
/// </summary>
public class BrawloutServerUnity : MonoBehaviour, IBeldeTecPlatform
{
	public const string SERVICE_URL_SETTING = "GAME_SERVICE_URL";
	public const string DEFAULT_SERVICE_URL = "ws://127.0.0.1:8088/";

	private readonly Queue<Action> _mainThreadActions = new Queue<Action>();
	private string _serviceUrl;
	private string _authTicket;
	private string _appVersion;
	private bool _genuine;
	private string _playerName;
	private string _os;
	private string _cpu;
	private string _gpu;
	private string _gpuVersion;
	private bool _extraDebug;
	private bool _logRequests;

	public string ServiceUrl { get { return _serviceUrl; } }
	public string AuthTicket { get { return _authTicket; } }
	public string Platform { get { return "Steam"; } }
	public string AppVersion { get { return _appVersion; } }
	public bool Genuine { get { return _genuine; } }
	public string SandboxType { get { return string.Empty; } }
	public string PlayerName { get { return _playerName; } }
	public string OS { get { return _os; } }
	public string CPU { get { return _cpu; } }
	public string GPU { get { return _gpu; } }
	public string GPUV { get { return _gpuVersion; } }
	public float RequestTimeoutSeconds { get { return 30f; } }
	public bool ExtraDebug { get { return _extraDebug; } }
	public bool LogRequests { get { return _logRequests; } }

	public void DebugMsg(string message)
	{
		Debug.Log("[BrawloutServer] " + message);
	}

	public void ExecuteOnMainThread(Action action)
	{
		lock (_mainThreadActions)
		{
			_mainThreadActions.Enqueue(action);
		}
	}

	public void UpdateFields()
	{
		// Read again on every call; an unset or empty variable gives the default URL.
		string url = Environment.GetEnvironmentVariable(SERVICE_URL_SETTING);
		_serviceUrl = string.IsNullOrEmpty(url) ? DEFAULT_SERVICE_URL : url;
		_authTicket = Singleton<OnlineHelper>.Instance.AuthTicket;
		_appVersion = EntryPoint.PRELOADED_CONFIG.version;
		_genuine = Application.genuine;
		PlayerSetup mainPlayer = Singleton<MenuSelections>.Instance.MainPlayerSetup;
		// Null when there is no main player setup.
		_playerName = mainPlayer != null ? mainPlayer.PlayerName : null;
		_os = SystemInfo.operatingSystem;
		_cpu = SystemInfo.processorType;
		_gpu = SystemInfo.graphicsDeviceName;
		_gpuVersion = SystemInfo.graphicsDeviceVersion;
		_extraDebug = GameplayController.DEBUG.extraDebug;
		_logRequests = GameplayController.DEBUG.logRequests;
	}

	private void Update()
	{
		// The lock is held only while taking one action, so an action may queue more without
		// deadlocking, and those still run in this frame. If an action throws, the rest wait until
		// the next Update.
		while (true)
		{
			Action action;
			lock (_mainThreadActions)
			{
				if (_mainThreadActions.Count == 0)
				{
					return;
				}
				action = _mainThreadActions.Dequeue();
			}
			action();
		}
	}
}
