/// <summary>
/// One row of a downloaded leaderboard.
/// </summary>
public class LeaderboardEntry
{
	/// <summary>
	/// Most detail ints Steam keeps per entry.
	/// </summary>
	public const int MAX_DETAILS = 64;

	public ulong id;
	public string name;
	public bool isVerifiedOnlineName;
	public uint rank;
	public uint score;
	public int[] steamScoreDetails = new int[0];
	public byte[] ps4Details;
}
