// Stand-in for UnityEngine.SystemInfo: facts about this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		private static string _deviceUniqueIdentifier;

		/// Stable for this machine and user: a hash of their names.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (_deviceUniqueIdentifier == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					_deviceUniqueIdentifier = BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
				}
				return _deviceUniqueIdentifier;
			}
		}
	}
}
