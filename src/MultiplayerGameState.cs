/// <summary>
/// Disconnected (zero) is the state when no multiplayer game runs, which the code also calls
/// Nothing, None and NotConnected.
/// </summary>
public enum MultiplayerGameState
{
	Disconnected = 0,
	Nothing = Disconnected,
	None = Disconnected,
	NotConnected = Disconnected,
	Connecting,
	Lobby,
	StageSelect,
	LoadingGameplay,
	InGameplay,
	MatchResults
}
