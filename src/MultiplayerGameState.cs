public enum MultiplayerGameState
{
	Disconnected = 0,
	Connecting,
	Lobby,
	StageSelect,
	LoadingGameplay,
	InGameplay,
	MatchResults
}
