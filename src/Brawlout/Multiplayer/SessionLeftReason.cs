namespace Brawlout.Multiplayer
{
	/// <summary>
	/// Sent as one byte in the connect and leave messages.
	/// </summary>
	public enum SessionLeftReason
	{
		NoReason = 0,
		Error,
		FindSessionError,
		NotJoinable,
		NotAuthenticated,
		AttributeCheckFailed,
		JoiningOtherSession,
		Kicked,
		P2PConnectionLost
	}
}
