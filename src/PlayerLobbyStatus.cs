/// <summary>
/// Sent as one byte in the lobby state messages; Nothing (zero) is an empty slot.
/// </summary>
public enum PlayerLobbyStatus
{
	Nothing = 0,
	Waiting,
	Connecting,
	SelectingCharacter,
	SelectingOptions,
	CharacterSelectReady,
	MatchResults,
	OutOfLobby
}
