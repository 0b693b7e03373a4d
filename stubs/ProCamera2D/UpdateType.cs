// Stands in for ProCamera2D's UpdateType: which engine update moves the camera.
namespace Com.LuisPedroFonseca.ProCamera2D
{
	public enum UpdateType
	{
		LateUpdate,
		FixedUpdate
	}
}
