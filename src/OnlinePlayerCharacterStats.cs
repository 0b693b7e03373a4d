using System;
using Newtonsoft.Json;

/// <summary>
/// One character's share of an OnlinePlayerStatsCategory.
/// </summary>
[Serializable]
public class OnlinePlayerCharacterStats
{
	[JsonProperty(PropertyName = "startMatches")]
	public int startedMatches;

	public int wins;
}
