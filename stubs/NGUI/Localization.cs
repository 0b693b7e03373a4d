// Stand-in for NGUI's Localization: keeps the current language; this repo ships no texts, so Get returns the key.
using UnityEngine;

public static class Localization
{
	private static string _language = "English";

	/// <summary>Setting a new language sends OnLocalize to every active object, so that their texts are fetched again.</summary>
	public static string language
	{
		get { return _language; }
		set
		{
			if (_language == value)
			{
				return;
			}
			_language = value;
			foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
			{
				go.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static string Get(string key)
	{
		return Get(key, true);
	}

	/// <summary>No text table is loaded here, so every key answers as itself (the warning is not logged, and there is no text to put the arguments in).</summary>
	public static string Get(string key, bool warnIfMissing, params string[] args)
	{
		return key;
	}
}
