using System;

/// <summary>
/// A player's state of one achievement, keyed by achievement id in PlayerProgressInfo.
/// </summary>
[Serializable]
public class AchievementData
{
	public int progress;
	public bool completed;
	public bool claimed;
}
