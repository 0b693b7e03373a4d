namespace Brawlout.Multiplayer
{
	/// <summary>
	/// Declared in progress order: the session compares states with &lt; and &gt;.
	/// </summary>
	public enum SessionState
	{
		NotInitialized,
		Initializing,
		Initialized,
		InitializingSession,
		FindingSession,
		CreatingSession,
		JoiningSession,
		SessionJoined,
		LeavingSession
	}
}
