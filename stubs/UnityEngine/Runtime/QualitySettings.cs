// Stand-in for UnityEngine.QualitySettings and its enums: settings kept as set; nothing is rendered.
namespace UnityEngine
{
	public static class QualitySettings
	{
		private static int _level = 3;

		public static int antiAliasing { get; set; }

		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;

		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;

		public static int shadowCascades { get; set; } = 2;

		public static int pixelLightCount { get; set; } = 2;

		public static int masterTextureLimit { get; set; }

		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

		public static int vSyncCount { get; set; } = 1;

		public static bool softParticles { get; set; }

		public static bool realtimeReflectionProbes { get; set; }

		public static bool billboardsFaceCameraPosition { get; set; }

		public static float lodBias { get; set; } = 1f;

		public static int maximumLODLevel { get; set; }

		public static int particleRaycastBudget { get; set; } = 256;

		public static int asyncUploadTimeSlice { get; set; } = 2;

		public static int asyncUploadBufferSize { get; set; } = 4;

		public static int GetQualityLevel()
		{
			return _level;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			// Only the index is kept. Unlike Unity, no other setting changes to match the level,
			// and applyExpensiveChanges is ignored.
			_level = index;
		}
	}

	public enum ShadowQuality
	{
		Disable = 0,
		HardOnly = 1,
		All = 2
	}

	public enum ShadowResolution
	{
		Low = 0,
		Medium = 1,
		High = 2,
		VeryHigh = 3
	}

	public enum ShadowProjection
	{
		CloseFit = 0,
		StableFit = 1
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}
}
