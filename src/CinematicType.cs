/// <summary>
/// Sets how a cinematic is built: camera editor, animation file or prefab.
/// </summary>
public enum CinematicType
{
	CameraEditor,
	AnimationFile,
	Prefab
}
