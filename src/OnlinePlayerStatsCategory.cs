using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Statistics of one kind of online match (ranked or friendly); keys as in the 1.0.0 layout.
/// </summary>
[Serializable]
public class OnlinePlayerStatsCategory
{
	public int elo;

	[JsonProperty(PropertyName = "startMatches")]
	public int startedMatches;

	public int wins;

	[JsonProperty(PropertyName = "chars")]
	public Dictionary<string, OnlinePlayerCharacterStats> characters;
}
