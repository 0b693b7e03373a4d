public enum SessionFinishReason
{
	NoReason = 0,
	Success,
	Error,
	LeftLobby,
	OpponentLeftLobby,
	P2PDisconnect
}
