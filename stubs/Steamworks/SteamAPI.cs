// Stand-in for Steamworks.NET's SteamAPI: starts the local Steam user and runs queued callbacks.
using System;

namespace Steamworks
{
	/// <summary>
	/// Settings (environment variables): STEAM_USER_ID (a 64-bit individual Steam id, default
	/// 76561197960265729), STEAM_PERSONA_NAME (default "Player"), STEAM_APP_ID (default 263720, the id
	/// the game's code checks invites and friends' games against) and STEAM_BROKER_PORT (default
	/// 27100, the loopback port of the broker that lets game processes meet).
	/// </summary>
	public static class SteamAPI
	{
		private const ulong DefaultUserId = 76561197960265729;
		private const uint DefaultAppId = 263720;
		private const int DefaultBrokerPort = 27100;

		private static SteamBroker _broker;

		internal static bool IsInitialized { get; private set; }
		internal static CSteamID LocalUser { get; private set; }
		internal static string PersonaName { get; private set; }
		internal static uint AppId { get; private set; }

		/// <summary>
		/// Starts the broker when its port is free, else uses the one already running there; then
		/// connects to it as a client.
		/// </summary>
		public static bool Init()
		{
			if (IsInitialized)
			{
				return true;
			}
			LocalUser = new CSteamID(ReadSetting("STEAM_USER_ID", DefaultUserId));
			if (!LocalUser.IsValid() || LocalUser.IsLobby())
			{
				Log("STEAM_USER_ID is not an individual Steam id; using " + DefaultUserId);
				LocalUser = new CSteamID(DefaultUserId);
			}
			string name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
			PersonaName = string.IsNullOrEmpty(name) ? "Player" : name;
			AppId = (uint)ReadSetting("STEAM_APP_ID", DefaultAppId);
			int port = (int)ReadSetting("STEAM_BROKER_PORT", DefaultBrokerPort);

			_broker = SteamBroker.TryStart(port);
			if (!SteamBrokerClient.Connect(port))
			{
				Log("no Steam broker on 127.0.0.1:" + port + "; the user stays logged off");
			}
			IsInitialized = true;
			return true;
		}

		public static void RunCallbacks()
		{
			if (IsInitialized)
			{
				CallbackDispatcher.Run();
			}
		}

		public static void Shutdown()
		{
			if (!IsInitialized)
			{
				return;
			}
			IsInitialized = false;
			SteamBrokerClient.Close();
			if (_broker != null)
			{
				_broker.Stop();
				_broker = null;
			}
			CallbackDispatcher.DropQueued();
		}

		private static ulong ReadSetting(string name, ulong defaultValue)
		{
			string text = Environment.GetEnvironmentVariable(name);
			ulong value;
			if (string.IsNullOrEmpty(text))
			{
				return defaultValue;
			}
			if (!ulong.TryParse(text, out value))
			{
				Log(name + " is not a number: " + text);
				return defaultValue;
			}
			return value;
		}

		internal static void Log(string message)
		{
			Console.WriteLine("[Steam] " + message);
		}

		internal static void LogException(Exception e)
		{
			Console.WriteLine("[Steam] " + e);
		}
	}
}
