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
		LeavingSession,
		// The console code's names for the first two steps.
		Connecting = Initializing,
		Connected = Initialized
	}
}
