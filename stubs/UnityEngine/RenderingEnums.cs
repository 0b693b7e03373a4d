// Stand-in for the engine's rendering, physics, animation and particle enums that the game names.
namespace UnityEngine
{
	[System.Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		DeferredShading = 3
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}

	public enum TextureFormat
	{
		RGBA32 = 4
	}

	public enum LightShadows
	{
		/// <summary>
		/// Unity's LightShadows also has Hard and Soft. With only None defined here, a light's
		/// shadows cannot be switched on.
		/// </summary>
		None = 0
	}

	public enum MotionVectorGenerationMode
	{
		Camera = 0,
		Object = 1,
		ForceNoMotion = 2
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		Acceleration = 5
	}

	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8
	}

	public enum ParticleSystemShapeType
	{
		Sphere = 0,
		Cone = 4,
		MeshRenderer = 13,
		SkinnedMeshRenderer = 14
	}

	public enum ParticleSystemMeshShapeType
	{
		Vertex = 0,
		Triangle = 2
	}

	public enum ParticleSystemOverlapAction
	{
		Ignore = 0,
		Kill = 1,
		Callback = 2
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}
}
