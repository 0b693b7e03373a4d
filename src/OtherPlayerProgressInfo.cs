using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The part of a player's progress that others may see (and that local-progress mode uploads);
/// keys as in PlayerProgressInfo.
/// </summary>
[Serializable]
public class OtherPlayerProgressInfo
{
	public string playerName;

	public bool verifiedOnlineAccount;

	public List<int> items;

	public Dictionary<string, CharacterProgress> characters;

	public OnlineStats onlineStats;

	[JsonProperty(PropertyName = "eqAvatar")]
	public int equippedAvatar;

	[JsonProperty(PropertyName = "eqMastery")]
	public string equippedMasteryTitle;
}
