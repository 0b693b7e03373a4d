// Stand-in for UnityEngine.Input and its key and touch types: no keyboard, mouse or touch screen reaches this engine.
using System;

namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds: " + index + " (no touches)");
		}
	}

	public enum KeyCode
	{
		None = 0,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292
	}

	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}
}
