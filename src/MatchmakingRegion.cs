using System.ComponentModel;

/// <summary>
/// Stored as int in the gameplay settings and sent as the session's "region" attribute; zero or less
/// means none chosen. The description is the label (and, upper-cased, its localisation key).
/// </summary>
public enum MatchmakingRegion
{
	[Description("North America")]
	NorthAmerica = 1,
	[Description("North America West")]
	NorthAmericaWest,
	[Description("South America")]
	SouthAmerica,
	[Description("Europe")]
	Europe,
	[Description("Africa")]
	Africa,
	[Description("Asia")]
	Asia,
	[Description("Japan")]
	Japan,
	[Description("Australia")]
	Australia
}
