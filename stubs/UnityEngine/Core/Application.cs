// Stand-in for UnityEngine.Application: paths, platform, frame rate, Quit.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Application
	{
		private static string _persistentDataPath;

		// Raised as the player shuts down, after OnApplicationQuit.
		public static event Action quitting;

		internal static bool QuitRequested;

		internal static void RaiseQuitting()
		{
			Action handler = quitting;
			if (handler != null)
			{
				handler();
			}
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		// This program runs as it was built; nothing here alters it afterwards.
		public static bool genuine
		{
			get { return true; }
		}

		// From the setting GAME_DATA_PATH, else a folder under the user's home.
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
					}
					Directory.CreateDirectory(path);
					_persistentDataPath = path;
				}
				return _persistentDataPath;
			}
		}

		// The repo's assets/ folder stands for the player's data folder.
		public static string dataPath
		{
			get { return AssetsFolder.Path; }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(AssetsFolder.Path, "StreamingAssets"); }
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					return RuntimePlatform.WindowsPlayer;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				{
					return RuntimePlatform.OSXPlayer;
				}
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				if (culture.Name.Length == 0)
				{
					return SystemLanguage.English;
				}
				if (culture.TwoLetterISOLanguageName == "zh")
				{
					return culture.Name.Contains("TW") || culture.Name.Contains("HK") || culture.Name.Contains("Hant") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				}
				CultureInfo neutral = culture.IsNeutralCulture ? culture : culture.Parent;
				SystemLanguage language;
				if (Enum.TryParse(neutral.EnglishName.Split(' ')[0], out language))
				{
					return language;
				}
				return SystemLanguage.Unknown;
			}
		}

		// No browser here: the URL is only logged.
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		// Ends the frame loop after the current frame.
		public static void Quit()
		{
			QuitRequested = true;
		}
	}

	// The repo's assets/ folder: the setting GAME_ASSETS_PATH, else the nearest assets/ above the program or the working directory.
	internal static class AssetsFolder
	{
		private static string _path;

		public static string Path
		{
			get
			{
				if (_path == null)
				{
					string path = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Find(AppContext.BaseDirectory) ?? Find(Directory.GetCurrentDirectory()) ?? System.IO.Path.Combine(Directory.GetCurrentDirectory(), "assets");
					}
					_path = path;
				}
				return _path;
			}
		}

		private static string Find(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = System.IO.Path.Combine(dir.FullName, "assets");
				if (Directory.Exists(candidate))
				{
					return candidate;
				}
			}
			return null;
		}
	}
}
