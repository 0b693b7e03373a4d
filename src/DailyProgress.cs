using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The day's objectives and login reward state; the server sets the day boundary (nextDay, in
/// milliseconds since OnlineHelper.EPOCH) and the login-day count.
/// </summary>
[Serializable]
public class DailyProgress
{
	public long nextDay;

	public int loginDay;

	public bool receivedReward;

	[JsonProperty(PropertyName = "objectives")]
	private List<ObjectiveData> objectives;

	[JsonIgnore]
	public List<ObjectiveData> Objectives
	{
		get
		{
			if (objectives == null)
			{
				objectives = new List<ObjectiveData>();
			}
			return objectives;
		}
		set { objectives = value; }
	}
}
