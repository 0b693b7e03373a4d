/// <summary>
/// A request to host a lobby for the given players; the main menu handles it once.
/// </summary>
public class PlayTogetherHostInfo
{
	public PlayTogheterInvitee[] invitees;
	public bool createLobbyProcessed;
}
