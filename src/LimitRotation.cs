using UnityEngine;

public class LimitRotation : MonoBehaviour
{
	private Transform thisTransform;

	public Vector3 minRotation = new Vector3(-180f, -180f, -180f);

	public Vector3 maxRotation = new Vector3(180f, 180f, 180f);

	private void Awake()
	{
		thisTransform = base.transform;
	}

	private void LateUpdate()
	{
		// Euler angles read back in 0..360, so negative minimums never bind; e.g. -10° reads as
		// 350 and is clamped to the max.
		float x = Mathf.Clamp(thisTransform.localEulerAngles.x, minRotation.x, maxRotation.x);
		float y = Mathf.Clamp(thisTransform.localEulerAngles.y, minRotation.y, maxRotation.y);
		float z = Mathf.Clamp(thisTransform.localEulerAngles.z, minRotation.z, maxRotation.z);
		thisTransform.localEulerAngles = new Vector3(x, y, z);
	}
}
