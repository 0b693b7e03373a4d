using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The player's progress, saved as encrypted JSON and loaded from the server. Same layout as
/// VersionUpgrader.PlayerProgressInfo1_1_0 plus the daily data, with pinata counts keyed by
/// (int)Pinata.PinataType2; the JsonProperty names are the stored keys. A null in stored JSON
/// overwrites what the constructor set, so the wrapped values are created again on first access.
/// </summary>
[Serializable]
public class PlayerProgressInfo
{
	public int coins;

	public int gems;

	public List<int> items;

	public Dictionary<string, CharacterProgress> characters;

	public Dictionary<int, int> pinatas;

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

	[JsonProperty(PropertyName = "daily")]
	private DailyProgress daily;

	public PlayerProgressInfo()
	{
		items = new List<int>();
		characters = new Dictionary<string, CharacterProgress>(30);
		pinatas = new Dictionary<int, int>(3);
		localStats = new LocalStats();
		achievements = new Dictionary<string, AchievementData>();
	}

	[JsonIgnore]
	public LocalStats LocalStats
	{
		get
		{
			if (localStats == null)
			{
				localStats = new LocalStats();
			}
			return localStats;
		}
		set { localStats = value; }
	}

	[JsonIgnore]
	public OnlineStats OnlineStats
	{
		get
		{
			if (onlineStats == null)
			{
				onlineStats = new OnlineStats();
			}
			return onlineStats;
		}
		set { onlineStats = value; }
	}

	[JsonIgnore]
	public Dictionary<string, AchievementData> Achievements
	{
		get
		{
			if (achievements == null)
			{
				achievements = new Dictionary<string, AchievementData>();
			}
			return achievements;
		}
	}

	[JsonIgnore]
	public DailyProgress Daily
	{
		get
		{
			if (daily == null)
			{
				daily = new DailyProgress();
			}
			return daily;
		}
		set { daily = value; }
	}

	/// <summary>
	/// Returns the entry for the id, creating and storing a new one on first use.
	/// </summary>
	public CharacterProgress EnsureCharacter(string characterId)
	{
		CharacterProgress characterProgress = null;
		characters.TryGetValue(characterId, out characterProgress);
		if (characterProgress == null)
		{
			characterProgress = new CharacterProgress();
			characters.Add(characterId, characterProgress);
		}
		return characterProgress;
	}

	/// <summary>
	/// Fills all three positions with 0, but only when the dictionary is null.
	/// </summary>
	public void EnsureEmoji()
	{
		if (equippedEmoji == null)
		{
			equippedEmoji = new Dictionary<StoreTauntEmoji.EmojiPosition, int>();
			equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Left, 0);
			equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Up, 0);
			equippedEmoji.Add(StoreTauntEmoji.EmojiPosition.Right, 0);
		}
	}
}
