/*
 * Runs a once-per-process version step that reads the stored version string from the main prefs
 * and then records the current configured version. Alongside it sit helpers for moving saved data
 * to the current format. WriteProgress serializes, encrypts and stores a progress object, and
 * CopyAchievementProgressToPlayerProgress rebuilds achievement entries from flat pref keys. The
 * nested 1.0.0 and 1.1.0 classes mirror older shapes of saved prefs and progress, and the two
 * binders map old serialized type names onto them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class VersionUpgrader
{
	/// <summary>
	/// Static, so it lasts for the whole process. It is set only after the new version has been
	/// written.
	/// </summary>
	private static bool UpgradeDoneThisRun = false;

	public static void Upgrade()
	{
		if (VersionUpgrader.UpgradeDoneThisRun)
		{
			return;
		}
		// A missing key yields "NONE".
		string current = Singleton<MenuSelections>.Instance.MainPrefs.GetString("VERSION_NUMBER", "NONE");
		PlayerProgressInfo1_1_0 newPlayerProgress = null;
		if (current != "1.0.0" && current == "NONE")
		{
		}
		if (current != "1.1.0" && current != "1.0.0" && current != "NONE")
		{
			if (newPlayerProgress != null)
			{
			}
		}
		// Written on the first call in each run whatever the earlier value was, so the next launch
		// reads the current version.
		Singleton<MenuSelections>.Instance.MainPrefs.SetString("VERSION_NUMBER", EntryPoint.PRELOADED_CONFIG.version);
		VersionUpgrader.UpgradeDoneThisRun = true;
	}

	/// <summary>
	/// Serializes without indentation, encodes as UTF-8, encrypts, then writes the result under the
	/// main player's platform id as the PlayerProgress save. The length passed is that of the
	/// encrypted array, since bytes is reassigned.
	/// </summary>
	private static void WriteProgress(PlayerProgressInfo ppInfo)
    {
		string serialized = JsonHelper.SerializeObject(ppInfo, Formatting.None);
		byte[] bytes = Encoding.UTF8.GetBytes(serialized);
		bytes = Cryptor.EncryptData(bytes, null);
		Singleton<StorageHelper>.Instance.WriteFileActual(Singleton<MenuSelections>.Instance.MainPlayerSetup.LocalPlatformUId, "PlayerProgress", bytes, bytes.Length, null, SaveType.PlayerProgress);
	}

	/// <summary>
	/// For each character in the store config, copies the numbered achievements 2 to 6 and 15,
	/// keyed as the character id followed by the number. For base characters only, it also copies
	/// the three arcade tower achievements, and two tutorial achievements follow at the end. For
	/// example, an id ABC yields the keys ABC2 through ABC6 and ABC15.
	/// </summary>
	private static void CopyAchievementProgressToPlayerProgress(PrefData1_1_0 prefData, PlayerProgressInfo1_1_0 ppInfo)
	{
		foreach (HeroInfo item in EntryPoint.GLOBAL_CONFIG.store.characters)
		{
			// Main based ones  numbers 2,3,4,5,6  "ACHIEVEMENT_COMPLETE_PROGRESS_N2_2"
			for (int i = 2; i <= 6; i++)
			{
				VersionUpgrader.CopyAchievement(item.characterID + "" + i, i, prefData, ppInfo);
			}
			// Special based ones, number 15 "ACHIEVEMENT_COMPLETE_PROGRESS_N2_15"
			VersionUpgrader.CopyAchievement(item.characterID + "" + 15, 15, prefData, ppInfo);
			// Arcade ones  "ARCADE_EASY_BEI", not variants, base only
			if (item.characterID == StoreManager.CharacterVariationBase(item.characterID))
			{
				// Towers come from casting 0, 1 and 2. EASY, MEDIUM and HARD need 8, 10 and 12
				// steps, and a value matching none of them keeps steps at 0, so any non-negative
				// progress marks it completed.
				for (int i = 0; i < 3; i++)
				{
					ArcadeModeManager.Tower tower = (ArcadeModeManager.Tower)i;
					int steps = 0;
					switch (tower)
					{
						case ArcadeModeManager.Tower.EASY:
							steps = 8;
							break;
						case ArcadeModeManager.Tower.MEDIUM:
							steps = 10;
							break;
						case ArcadeModeManager.Tower.HARD:
							steps = 12;
							break;
					}
					// The key uses the enum name, so EASY gives ARCADE_EASY_ followed by the
					// character id.
					VersionUpgrader.CopyAchievement("ARCADE_" + tower.ToString() + "_" + item.characterID, steps, prefData, ppInfo);
				}
			}
		}
		// The basic tutorial needs 20 steps and the advanced one 10.
		VersionUpgrader.CopyAchievement("ACH_COMPLETE_BASIC_TUTORIAL", 20, prefData, ppInfo);
		VersionUpgrader.CopyAchievement("ACH_COMPLETE_ADVANCED_TUTORIAL", 10, prefData, ppInfo);
	}

	/// <summary>
	/// Reads the progress and the claim flag with 0 as their default and adds one entry. An entry
	/// is completed if it is claimed or its progress reaches the step count, so progress 9 of 8
	/// counts, and so does a claimed entry with progress 0. Only a stored 1 counts as claimed, and
	/// Dictionary.Add throws if the id is already present.
	/// </summary>
	private static void CopyAchievement(string achievementId, int achievementsStepCount, PrefData1_1_0 prefData, PlayerProgressInfo1_1_0 ppInfo)
    {
		int Progress = prefData.GetInt("ACHIEVEMENT_COMPLETE_PROGRESS_" + achievementId, 0);
		bool Claimed = prefData.GetInt("ACHIEVEMENT_REWARDS_CLAIMED_" + achievementId, 0) == 1;
		bool Completed = Claimed || Progress >= achievementsStepCount;
		ppInfo.Achievements.Add(achievementId, new AchievementData
		{
			claimed = Claimed,
			completed = Completed,
			progress = Progress
		});
	}

	/// <summary>
	/// Calls to this method are compiled away unless DEBUG_VA is defined where they are made.
	/// </summary>
	[Conditional("DEBUG_VA")]
	public static void LOG(string msg)
	{
		Debug.Log(msg);
	}

	/// <summary>
	/// Key-to-Pref map in the old pref layout. Each Set replaces the whole Pref, so setting an int
	/// clears any string or float stored under that key. Each Get reads only its own slot, so
	/// GetInt on a key written by SetString returns 0, not the default.
	/// </summary>
	[Serializable]
	private class PrefData1_1_0
	{
		[SerializeField]
		public Dictionary<string, Pref> prefs;

		public PrefData1_1_0()
		{
			this.prefs = new Dictionary<string, Pref>();
		}

		public void SetInt(string key, int value)
		{
			if (this.prefs.ContainsKey(key))
			{
				this.prefs[key] = new Pref(string.Empty, value, 0f);
				return;
			}
			this.prefs.Add(key, new Pref(string.Empty, value, 0f));
		}

		public void SetFloat(string key, float value)
		{
			if (this.prefs.ContainsKey(key))
			{
				this.prefs[key] = new Pref(string.Empty, 0, value);
				return;
			}
			this.prefs.Add(key, new Pref(string.Empty, 0, value));
		}

		public void SetString(string key, string value)
		{
			if (this.prefs.ContainsKey(key))
			{
				this.prefs[key] = new Pref(value, 0, 0f);
				return;
			}
			this.prefs.Add(key, new Pref(value, 0, 0f));
		}

		public int GetInt(string key, int defaultValue)
		{
			if (this.prefs.ContainsKey(key))
			{
				return this.prefs[key].intValue;
			}
			return defaultValue;
		}

		public float GetFloat(string key, float defaultValue)
		{
			if (this.prefs.ContainsKey(key))
			{
				return this.prefs[key].floatValue;
			}
			return defaultValue;
		}

		public string GetString(string key, string defaultValue)
		{
			if (this.prefs.ContainsKey(key))
			{
				return this.prefs[key].stringValue;
			}
			return defaultValue;
		}

		public bool HasKey(string key)
		{
			return this.prefs.ContainsKey(key);
		}

		public void DeleteKey(string key)
		{
			if (this.prefs.ContainsKey(key))
			{
				this.prefs.Remove(key);
			}
		}
	}

	/// <summary>
	/// Redirects the old FilePrefs+PrefData type name to PrefData1_1_0. Other names resolve by type
	/// and assembly name, and Type.GetType returns null when that lookup fails.
	/// </summary>
	private class OldPrefsBinder1_1_0 : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = null;
			if (typeName == "FilePrefs+PrefData")
			{
				type = typeof(PrefData1_1_0);
			}
			else
			{
				type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			}
			return type;
		}
	}

	/// <summary>
	/// Older progress shape whose private fields carry JsonProperty so they are serialized. The
	/// matching public getters are marked JsonIgnore and create an empty object whenever their
	/// field is null.
	/// </summary>
	[Serializable]
	public class PlayerProgressInfo1_1_0
	{
		public int coins;

		public int gems;

		public List<int> items;

		public Dictionary<string, CharacterProgress> characters;

		public Dictionary<Pinata.PinataType, int> pinatas;

		[JsonProperty(PropertyName = "onlineStats")]
		private OnlineStats onlineStats;

		[JsonProperty(PropertyName = "eqAvatar")]
		public int equippedAvatar = 0;

		[JsonProperty(PropertyName = "eqMastery")]
		public string equippedMasteryTitle;

		[JsonProperty(PropertyName = "eqKO")]
		public int equippedKO;

		[JsonProperty(PropertyName = "eqKTrail")]
		public int equippedKnockbackTrail;

		[JsonProperty(PropertyName = "eqKSuper")]
		public int equippedKnockbackSuper;

		[JsonProperty(PropertyName = "eqEmoji")]
		public Dictionary<StoreTauntEmoji.EmojiPosition, int> equippedEmoji;

		[JsonProperty(PropertyName = "localStats")]
		private LocalStats localStats;

		[JsonProperty(PropertyName = "achievements")]
		private Dictionary<string, AchievementData> achievements;

		public PlayerProgressInfo1_1_0()
		{
			items = new List<int>();
			// 30 and 3 are initial capacities, not limits.
			characters = new Dictionary<string, CharacterProgress>(30);
			pinatas = new Dictionary<Pinata.PinataType, int>(3);
			this.localStats = new LocalStats();
			this.achievements = new Dictionary<string, AchievementData>();
		}

		[JsonIgnore]
		public LocalStats LocalStats
		{
			get
			{
				if (this.localStats == null)
				{
					this.localStats = new LocalStats();
				}
				return this.localStats;
			}
		}

		/// <summary>
		/// The constructor does not set onlineStats, so this getter creates it on first access.
		/// </summary>
		[JsonIgnore]
		public OnlineStats OnlineStats
        {
			get
            {
				if (this.onlineStats == null)
                {
					this.onlineStats = new OnlineStats();
				}
				return this.onlineStats;
			}
        }

		[JsonIgnore]
		public Dictionary<string, AchievementData> Achievements
		{
			get
			{
				if (this.achievements == null)
				{
					this.achievements = new Dictionary<string, AchievementData>();
				}
				return this.achievements;
			}
		}

		/// <summary>
		/// Returns the existing entry, or creates and adds an empty CharacterProgress for the id.
		/// </summary>
		public CharacterProgress EnsureCharacter(string characterId)
		{
			CharacterProgress characterProgress = null;
			this.characters.TryGetValue(characterId, out characterProgress);
			if (characterProgress == null)
			{
				characterProgress = new CharacterProgress();
				this.characters.Add(characterId, characterProgress);
			}
			return characterProgress;
		}

		/// <summary>
		/// Fills the three emoji slots with 0 only when the dictionary is null. An existing
		/// dictionary is left as it is, even if a slot is missing.
		/// </summary>
		public void EnsureEmoji()
		{
			if (this.equippedEmoji == null)
			{
				this.equippedEmoji = new Dictionary<StoreTauntEmoji.EmojiPosition, int>();
				this.equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Left, 0);
				this.equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Up, 0);
				this.equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Right, 0);
			}
		}
	}

	/// <summary>
	/// 1.0.0 progress shape, with separate normal and ranked online stats stored under stats and
	/// rstats.
	/// </summary>
	[Serializable]
	public class PlayerProgressInfo1_0_0
	{
		public int coins;

		public int gems;

		public List<int> items;

		public Dictionary<string, CharacterProgress> characters;

		public Dictionary<Pinata.PinataType, int> pinatas;

		[JsonProperty(PropertyName = "stats")]
		public OnlinePlayerStatsCategory1_0_0 normalStats;

		[JsonProperty(PropertyName = "rstats")]
		public OnlinePlayerStatsCategory1_0_0 rankedStats;

		[JsonProperty(PropertyName = "eqAvatar")]
		public int equippedAvatar = 0;

		[JsonProperty(PropertyName = "eqMastery")]
		public string equippedMasteryTitle;

		[JsonProperty(PropertyName = "eqKO")]
		public int equippedKO;

		[JsonProperty(PropertyName = "eqKTrail")]
		public int equippedKnockbackTrail;

		[JsonProperty(PropertyName = "eqKSuper")]
		public int equippedKnockbackSuper;

		[JsonProperty(PropertyName = "eqEmoji")]
		public Dictionary<StoreTauntEmoji.EmojiPosition, int> equippedEmoji;

		private LocalStats1_0_0 localStats;

		public PlayerProgressInfo1_0_0()
		{
			items = new List<int>();
			characters = new Dictionary<string, CharacterProgress>(30);
			pinatas = new Dictionary<Pinata.PinataType, int>(3);
			this.localStats = new LocalStats1_0_0();
		}

		public LocalStats1_0_0 LocalStats
		{
			get
			{
				if (this.localStats == null)
				{
					this.localStats = new LocalStats1_0_0();
				}
				return this.localStats;
			}
		}

		/// <summary>
		/// Follows the same create-on-miss rule as in PlayerProgressInfo1_1_0.
		/// </summary>
		public CharacterProgress EnsureCharacter(string characterId)
		{
			CharacterProgress characterProgress = null;
			this.characters.TryGetValue(characterId, out characterProgress);
			if (characterProgress == null)
			{
				characterProgress = new CharacterProgress();
				this.characters.Add(characterId, characterProgress);
			}
			return characterProgress;
		}

		public void EnsureEmoji()
		{
			if (this.equippedEmoji == null)
			{
				this.equippedEmoji = new Dictionary<StoreTauntEmoji.EmojiPosition, int>();
				this.equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Left, 0);
				this.equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Up, 0);
				this.equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Right, 0);
			}
		}
	}

	/// <summary>
	/// Per-mode online stats in the 1.0.0 shape. The counters start at 0 and the per-character map
	/// starts null.
	/// </summary>
	[Serializable]
	public class OnlinePlayerStatsCategory1_0_0
	{
		public int elo = 0;

		[JsonProperty(PropertyName = "startMatches")]
		public int startedMatches = 0;

		[JsonProperty(PropertyName = "finMatches")]
		public int finishedMatches = 0;

		public int wins = 0;

		[JsonProperty(PropertyName = "disc")]
		public int disconnects = 0;

		[JsonProperty(PropertyName = "chars")]
		public Dictionary<string, OnlinePlayerCharacterStats> characters;
	}

	[Serializable]
	public class LocalStats1_0_0
	{
		[JsonProperty(PropertyName = "cpCount")]
		public int couchPlayCount = 0;

		[JsonProperty(PropertyName = "winAi")]
		public int winAgainstAICount = 0;
	}

	/// <summary>
	/// Matches the three old names PlayerProgressInfo, LocalStats and OnlinePlayerStatsCategory
	/// exactly and maps them to the 1.0.0 classes. Any other name goes through Type.GetType, which
	/// yields null if the type is not found.
	/// </summary>
	private class OldProgressBinder1_0_0 : SerializationBinder
	{
		// Rebinds the serialized types to your types.
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = null;
			if (typeName == "PlayerProgressInfo")
			{
				type = typeof(PlayerProgressInfo1_0_0);
			}
			else if (typeName == "LocalStats")
			{
				type = typeof(LocalStats1_0_0);
			}
			else if (typeName == "OnlinePlayerStatsCategory")
			{
				type = typeof(OnlinePlayerStatsCategory1_0_0);
			}
			else
			{
				type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
			}
			return type;
		}
	}

}
