namespace Brawlout.Multiplayer
{
	/// <summary>
	/// The first byte of every P2P message. Zero and MAX_VALUE are invalid; Authenticate is written as a
	/// raw 3 by the Steam transport.
	/// </summary>
	public enum MultiplayerMessageType
	{
		Ping = 1,
		PingResponse = 2,
		Authenticate = 3,
		AuthenticateResponse,
		ConnectForAuth,
		LeaveSession,
		ClientReady,
		LobbyState,
		StageState,
		GoToStageSelect,
		LoadGameplay,
		StartPlaying,
		GameplayState,
		FrameInputs,
		TauntEmojiMessage,
		LobbyAccepted,
		MAX_VALUE
	}
}
