// Stand-in for UnityEngine.PlayerPrefs: a prefs file under Application.persistentDataPath; the game keeps its prefs in its own files and only clears these.
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		public static void DeleteAll()
		{
			string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
	}
}
