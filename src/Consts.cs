/// <summary>
/// Sizes of the pools filled at start so that play does not allocate (each pool still grows when
/// it runs out), and the community links of the main menu.
/// </summary>
public static class Consts
{
	public const int STORED_MOVE_CACHE_SIZE = 32;
	/// <summary>
	/// Pathfinding worker threads; the pool keeps at most 10 worker slots.
	/// </summary>
	public const int THREAD_POOL_SIZE = 2;
	public const int AI_INPUT_CACHE_SIZE = 64;
	public const int AI_MOVEMENTINFO_CACHE_SIZE = 64;
	public const int AI_PATHFINDING_LOCATION_CACHE_SIZE = 1000;

	/// <summary>
	/// The game's own links are not part of this repository; an empty URL opens nothing.
	/// </summary>
	public const string URL_TWITTER = "";
	public const string URL_FACEBOOK = "";
	public const string URL_DISCORD = "";
	public const string URL_REDDIT = "";
	public const string URL_ROADMAP = "";
	public const string URL_FORUM = "";
}
