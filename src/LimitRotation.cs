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
		// Euler angles read back in 0..360, so they are mapped to -180..180 before clamping; e.g. -10° reads as
		// 350 and is mapped back to -10.
		float x = Mathf.Clamp(Mathf.DeltaAngle(0f, thisTransform.localEulerAngles.x), minRotation.x, maxRotation.x);
		float y = Mathf.Clamp(Mathf.DeltaAngle(0f, thisTransform.localEulerAngles.y), minRotation.y, maxRotation.y);
		float z = Mathf.Clamp(Mathf.DeltaAngle(0f, thisTransform.localEulerAngles.z), minRotation.z, maxRotation.z);
		thisTransform.localEulerAngles = new Vector3(x, y, z);
	}
}
