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
		public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
		public AntialiasingModel antialiasing = new AntialiasingModel();
		public MotionBlurModel motionBlur = new MotionBlurModel();
		public BloomModel bloom = new BloomModel();
		public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
		public GrainModel grain = new GrainModel();
		public VignetteModel vignette = new VignetteModel();
	}

	[Serializable]
	public abstract class PostProcessingModel
	{
		public bool enabled;
	}

	[Serializable]
	public class AmbientOcclusionModel : PostProcessingModel
	{
	}

	[Serializable]
	public class MotionBlurModel : PostProcessingModel
	{
	}

	[Serializable]
	public class BloomModel : PostProcessingModel
	{
	}

	[Serializable]
	public class ChromaticAberrationModel : PostProcessingModel
	{
	}

	[Serializable]
	public class GrainModel : PostProcessingModel
	{
	}

	[Serializable]
	public class VignetteModel : PostProcessingModel
	{
	}

	[Serializable]
	public class AntialiasingModel : PostProcessingModel
	{
		public Settings settings;

		public enum Method
		{
			Fxaa,
			Taa
		}

		public enum FxaaPreset
		{
			ExtremePerformance,
			Performance,
			Default,
			Quality,
			ExtremeQuality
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
