/// <summary>
/// Sent as one byte in the lobby state messages; Waiting (zero) is a slot with no player, which
/// the lobby code also calls Nothing.
/// </summary>
public enum PlayerLobbyStatus
{
	Waiting = 0,
	Nothing = Waiting,
	Connecting,
	SelectingCharacter,
	SelectingOptions,
	CharacterSelectReady,
	MatchResults,
	OutOfLobby
}
