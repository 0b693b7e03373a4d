// Stand-in for the game's backend server: starts BackendServer on the loopback address until Ctrl+C.
using System;
using System.Threading;

namespace Backend
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : BackendServer.DEFAULT_PORT;
			string appId = Environment.GetEnvironmentVariable("STEAM_APP_ID");
			using (BackendServer server = new BackendServer(port, string.IsNullOrEmpty(appId) ? BackendServer.DEFAULT_APP_ID : uint.Parse(appId)))
			{
				server.Start();
				Console.WriteLine("Backend stand-in listening on ws://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
				ManualResetEvent stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
		}
	}
}
