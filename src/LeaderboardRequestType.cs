using System.ComponentModel;

/// <summary>
/// The description is the label's localisation key (upper-cased).
/// </summary>
public enum LeaderboardRequestType
{
	Global,
	[Description("Around User")]
	AroundUser,
	Friends
}
