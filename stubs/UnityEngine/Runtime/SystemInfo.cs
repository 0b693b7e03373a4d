// Stand-in for UnityEngine.SystemInfo: facts about this machine; there is no graphics device.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		private static string _deviceUniqueIdentifier;

		// Stable for this machine and user: a hash of their names.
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

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		// The CPU's model name where the system tells it (/proc/cpuinfo), else its architecture.
		public static string processorType
		{
			get
			{
				const string cpuInfo = "/proc/cpuinfo";
				if (File.Exists(cpuInfo))
				{
					foreach (string line in File.ReadLines(cpuInfo))
					{
						if (line.StartsWith("model name"))
						{
							return line.Substring(line.IndexOf(':') + 1).Trim();
						}
					}
				}
				return RuntimeInformation.ProcessArchitecture.ToString();
			}
		}

		// What the engine reports when it runs without graphics.
		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "NULL 1.0 [1.0]"; }
		}
	}
}
