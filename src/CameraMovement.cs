using System;

/// <summary>
/// A camera cinematic played by a move: from castingFrame on, the prefab's camera animation runs
/// for duration seconds, fading in and out of the gameplay camera, optionally with its own depth of
/// field focal distance.
/// </summary>
[Serializable]
public class CameraMovement : ICloneable
{
	public int castingFrame;
	public CameraAnimation prefab;
	public float duration = 1f;
	public float fadeInLength = 0.2f;
	public float fadeOutLength = 0.2f;
	public bool DOFOverride;
	public float overrideFocalDistance;

	public object Clone()
	{
		return CloneObject.Clone(this);
	}
}
