/// <summary>
/// An invitation to join a session, kept until the main menu joins or drops it.
/// </summary>
public class SessionInviteInfo
{
	public string sessionHandle;
	public ulong invitedPlayerId;
	public ulong senderPlayerId;
	public string senderPlayerName;
	/// <summary>
	/// The player accepted it outside the game (e.g. from the overlay).
	/// </summary>
	public bool acceptedInvitation;
	public bool showedPopup;
}
