using System.ComponentModel;

/// <summary>
/// The name, lower-cased, is the request's "t" value; the description is the localisation key.
/// </summary>
public enum MatchHistoryRequestType
{
	[Description("ALL")]
	All,
	[Description("RANKED_MATCH")]
	Ranked,
	[Description("QUICK_MATCH")]
	Quick
}
