// Stand-in for UnityEngine.Debug: log messages to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message, null);
		}

		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message, context);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message, null);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message, context);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message, null);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message, context);
		}

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		public static void LogException(Exception exception, Object context)
		{
			string text = exception.GetType().FullName + ": " + exception.Message;
			Console.Error.WriteLine(text + Environment.NewLine + exception.StackTrace);
			Application.RaiseLog(text, exception.StackTrace ?? string.Empty, LogType.Exception);
		}

		// Pauses the editor; a player has none, so nothing happens.
		public static void Break()
		{
		}

		// Drawn in the editor's scene view only; this stand-in has no view.
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		private static void Write(LogType type, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			switch (type)
			{
				case LogType.Warning:
					Console.WriteLine("Warning: " + text);
					break;
				case LogType.Error:
					Console.Error.WriteLine("Error: " + text);
					break;
				default:
					Console.WriteLine(text);
					break;
			}
			Application.RaiseLog(text, string.Empty, type);
		}
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
