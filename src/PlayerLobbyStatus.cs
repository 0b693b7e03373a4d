/// <summary>
/// Sent as one byte in the lobby state messages; Waiting (zero) is a slot with no player, which
/// the lobby code also calls Nothing and the menus OutOfLobby.
/// </summary>
public enum PlayerLobbyStatus
{
	Waiting = 0,
	Nothing = Waiting,
	OutOfLobby = Waiting,
	Connecting,
	SelectingCharacter,
	SelectingOptions,
	CharacterSelectReady,
	MatchResults
}
