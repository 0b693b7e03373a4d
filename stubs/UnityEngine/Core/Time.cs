// Stand-in for UnityEngine.Time: frame time that the frame loop advances by fixed steps.
namespace UnityEngine
{
	public static class Time
	{
		private static float _timeScale = 1f;
		private static float _fixedDeltaTime = 0.02f;

		internal static double TimeExact;
		internal static double FixedTimeExact;
		internal static double UnscaledTimeExact;
		internal static float FrameDelta;
		internal static float UnscaledFrameDelta;
		internal static bool InFixedStep;

		public static float time
		{
			get { return InFixedStep ? (float)FixedTimeExact : (float)TimeExact; }
		}

		public static float deltaTime
		{
			get { return InFixedStep ? _fixedDeltaTime : FrameDelta; }
		}

		public static float unscaledTime
		{
			get { return (float)UnscaledTimeExact; }
		}

		public static float unscaledDeltaTime
		{
			get { return UnscaledFrameDelta; }
		}

		public static float fixedDeltaTime
		{
			get { return _fixedDeltaTime; }
			set { _fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value < 0f ? 0f : value; }
		}

		public static int frameCount { get; internal set; }

		// Frame-based, as the rest of time here, so that runs are repeatable.
		public static float realtimeSinceStartup
		{
			get { return (float)UnscaledTimeExact; }
		}
	}
}
