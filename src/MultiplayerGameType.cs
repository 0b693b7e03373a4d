/// <summary>
/// Sent as the session's "gameType" attribute; a private lobby is 3 (OnlineHelper.GetPrivateLobbyAttributes).
/// </summary>
public enum MultiplayerGameType
{
	QuickMatch = 1,
	RankedMatch = 2,
	PrivateLobby = 3
}
