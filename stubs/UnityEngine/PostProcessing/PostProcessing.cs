// Stand-in for Unity's Post-Processing Stack v1: a profile of effect models that keep their settings; nothing is rendered.
using System;

namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	public class PostProcessingProfile : ScriptableObject
	{
		/// <summary>
		/// Each model here is a struct, so a copy read from a profile field does not write back to
		/// it. In Post-Processing Stack v1 the models are classes shared by reference.
		/// </summary>
		public FogModel fog;
		public AntialiasingModel antialiasing;
		public AmbientOcclusionModel ambientOcclusion;
		public ScreenSpaceReflectionModel screenSpaceReflection;
		public DepthOfFieldModel depthOfField;
		public MotionBlurModel motionBlur;
		public EyeAdaptationModel eyeAdaptation;
		public BloomModel bloom;
		public ColorGradingModel colorGrading;
		public UserLutModel userLut;
		public ChromaticAberrationModel chromaticAberration;
		public GrainModel grain;
		public VignetteModel vignette;
	}

	[Serializable]
	public struct FogModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct ScreenSpaceReflectionModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct DepthOfFieldModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct EyeAdaptationModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct ColorGradingModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct UserLutModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct AmbientOcclusionModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct MotionBlurModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct BloomModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct ChromaticAberrationModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct GrainModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct VignetteModel
	{
		public bool enabled;
	}

	[Serializable]
	public struct AntialiasingModel
	{
		public bool enabled;
		public Settings settings;

		public enum Method
		{
			Fxaa
		}

		public enum FxaaPreset
		{
			ExtremePerformance,
			Performance,
			Default,
			Quality
		}

		[Serializable]
		public struct FxaaSettings
		{
			public FxaaPreset preset;
		}

		[Serializable]
		public struct Settings
		{
			public Method method;
			public FxaaSettings fxaaSettings;
		}
	}
}
