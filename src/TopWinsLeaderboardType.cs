/// <summary>
/// The name is the leaderboard name.
/// </summary>
public enum TopWinsLeaderboardType
{
	TopWins,
	TopWinsMonth
}
