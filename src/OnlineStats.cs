using System;
using Newtonsoft.Json;

/// <summary>
/// Online match statistics kept by the server, split into ranked and friendly matches; Daily holds
/// the same counts for the current day only.
/// </summary>
[Serializable]
public class OnlineStats
{
	public OnlinePlayerStatsCategory Ranked = new OnlinePlayerStatsCategory();

	public OnlinePlayerStatsCategory Friendly = new OnlinePlayerStatsCategory();

	public int currentWinStreak;

	/// <summary>
	/// Most stocks left at the end of a won match.
	/// </summary>
	public int maxLives;

	public int openedPinatasCount;

	[JsonProperty(PropertyName = "daily")]
	private OnlineStats daily;

	[JsonIgnore]
	public OnlineStats Daily
	{
		get
		{
			if (daily == null)
			{
				daily = new OnlineStats();
			}
			return daily;
		}
		set { daily = value; }
	}

	[JsonIgnore]
	public int WinsTotal
	{
		get { return (Ranked != null ? Ranked.wins : 0) + (Friendly != null ? Friendly.wins : 0); }
	}
}
