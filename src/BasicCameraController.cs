/*
 * Each fixed step, frames all characters. It merges their box collider bounds, pads them, and
 * centres the camera on the result. It then backs the camera off along -z until the padded box
 * fits the vertical field of view, and clamps the position to the inspector limits. Initialize
 * must run first to cache the Transform and Camera; until then FixedUpdate does nothing.
 */
using UnityEngine;

public class BasicCameraController : MonoBehaviour {

	protected Camera cam;						// our camera
	protected Vector3 targetPosition;			// where the camera is looking
	protected Transform xForm;					// camera Transform
	private bool initialized = false;

	[Range(0.0f, 10.0f)]
	public float movementSpeed = 3.0f;
	[Range(0.0f, 10.0f)]
	public float zoomSpeed = 3.0f;
	[Range(-100.0f, 0.0f)]
	public float minZoom = -5.0f;
	[Range(-100.0f, 0.0f)]
	public float maxZoom = -30.0f;

	//Limits
	[Range(-50.0f, 0.0f)]
	public float minX = -20.0f;
	[Range(0.0f, 50.0f)]
	public float maxX = 20.0f;
	[Range(-50.0f, 50.0f)]
	public float minY = -40.0f;
	[Range(0.0f, 100.0f)]
	public float maxY = 40.0f;

	/// <summary>
	/// World units added on every side of the characters' combined bounds.
	/// </summary>
	const float MARGIN = 2f;

	public void Initialize ()
	{
		xForm = transform;							// cache Transform; it's faster
		cam = GetComponent <Camera>();				// cache the camera
		initialized = true;
	}

	void FixedUpdate ()
	{
		if (initialized)	//Try to prevent null reference exceptions when changing menu -> gameplay while camera is calculating
		{
			CalculatePosition();			// see where we want the camera to be
			PositionCamera();				// put the camera there
		}
	}

	void LateUpdate ()
	{
		if (initialized)
		{
		}
	}

	void CalculatePosition ()
	{
		targetPosition = Vector3.zero;

		// With no characters min stays above max, so the centre comes out at 0 and the spans are
		// negative; z then turns positive and the clamp pins it at minZoom.
		float minx = 1000.0f;
		float maxx = -1000.0f;
		float miny = 1000.0f;
		float maxy = -1000.0f;

		foreach(BrawlerCharacterController character in GameplayController.Instance.CharacterControllers)
		{
			minx = Mathf.Min(character.Character.Movement.BoxCollider.bounds.min.x, minx);
			maxx = Mathf.Max(character.Character.Movement.BoxCollider.bounds.max.x, maxx);
			miny = Mathf.Min(character.Character.Movement.BoxCollider.bounds.min.y, miny);
			maxy = Mathf.Max(character.Character.Movement.BoxCollider.bounds.max.y, maxy);
		}

		minx -= MARGIN;
		miny -= MARGIN;
		maxx += MARGIN;
		maxy += MARGIN;

		targetPosition.x = (minx + maxx)/2.0f;
		targetPosition.y = (miny + maxy)/2.0f;

		// Half-height seen at distance 1. Example: bounds x -3..5 padded to -5..7 give half span
		// 6; at 60° fov tan 30° is 0.577, so the distance is 10.39 and z is -10.39, inside
		// -30..-5.
		float vertScale = Mathf.Tan(0.5f * Mathf.Deg2Rad * cam.fieldOfView);
		float distX = ((maxx - minx)/2.0f) / vertScale;
		float distY = ((maxy - miny)/2.0f) / vertScale;

		targetPosition.z = -Mathf.Max(distX, distY);

		targetPosition.x = Mathf.Clamp(targetPosition.x, this.minX, this.maxX);
		targetPosition.y = Mathf.Clamp(targetPosition.y, this.minY, this.maxY);
		targetPosition.z = Mathf.Clamp(targetPosition.z, this.maxZoom, this.minZoom);
		

		//This currently moves / zooms the camera directly to the position
		xForm.position = targetPosition;
	}

	void PositionCamera ()
	{
		Vector3 newPosition = Vector3.zero;

		// Runs inside FixedUpdate, so Time.deltaTime is the fixed step; Mathf.Lerp clamps the
		// factor at 1.
		newPosition.x = Mathf.Lerp(xForm.position.x, targetPosition.x, movementSpeed * Time.deltaTime );

		newPosition.y = Mathf.Lerp(xForm.position.y, targetPosition.y, movementSpeed * Time.deltaTime );

		newPosition.z = Mathf.Lerp(xForm.position.z, targetPosition.z, zoomSpeed * Time.deltaTime );

		xForm.position = newPosition;
	}

	public bool AllPlayersVisible(Vector3 minPoint, Vector3 maxPoint)
	{
		return IsPointVisible(minPoint) && IsPointVisible(maxPoint);
	}

	private bool IsPointVisible(Vector3 point)
	{
		Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(cam);
    foreach (Plane plane in frustumPlanes)
    {
        // Frustum plane normals point inward, so a point on the negative side of any plane is
        // outside the view.
        if (plane.GetSide(point) == false)
					return false;
    }
    return true;
	}
}
