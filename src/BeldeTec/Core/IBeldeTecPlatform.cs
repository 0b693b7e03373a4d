using System;

namespace BeldeTec.Core
{
	/// <summary>
	/// What the backend client needs from the game: where to connect, who is signing in, and a
	/// way back to the main thread. Values are read on the socket and sender threads, so
	/// UpdateFields copies them from the game on the main thread.
	/// </summary>
	public interface IBeldeTecPlatform
	{
		string ServiceUrl { get; }
		string AuthTicket { get; }
		string Platform { get; }
		string AppVersion { get; }
		bool Genuine { get; }
		string SandboxType { get; }
		string PlayerName { get; }
		string OS { get; }
		string CPU { get; }
		string GPU { get; }
		string GPUV { get; }
		float RequestTimeoutSeconds { get; }
		bool ExtraDebug { get; }
		bool LogRequests { get; }

		void DebugMsg(string message);
		void ExecuteOnMainThread(Action action);
		void UpdateFields();
	}
}
