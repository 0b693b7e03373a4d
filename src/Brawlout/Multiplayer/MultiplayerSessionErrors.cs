/*
 * Holds string keys for multiplayer session errors.
 */
namespace Brawlout.Multiplayer
{
	public sealed class MultiplayerSessionErrors
	{
		#region All availale errors
		public const string UNKNOWN = "";
		public const string NO_CONNECTION = "LOBBY_NO_CONNECTION";
		public const string SESSION_NOT_AVAILABLE = "LOBBY_NOT_AVAILABLE";
		public const string SESSION_FULL = "LOBBY_FULL";
		#endregion
	}
}
