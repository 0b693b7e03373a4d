// Stand-in for the game's backend server: one client connection, with its AES key and the player it signed in as.
using System;
using System.Security.Cryptography;

namespace Backend
{
	public class BackendSession : IDisposable
	{
		public Aes Aes { get; set; }
		public string PlayerId { get; set; }

		public void Dispose()
		{
			if (Aes != null)
			{
				Aes.Dispose();
			}
		}
	}
}
