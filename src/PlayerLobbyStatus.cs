/// <summary>
/// Sent as one byte in the lobby state messages; Waiting (zero) is a slot with no player.
/// </summary>
public enum PlayerLobbyStatus
{
	Waiting = 0,
	Connecting,
	SelectingCharacter,
	SelectingOptions,
	CharacterSelectReady,
	MatchResults,
	OutOfLobby
}
