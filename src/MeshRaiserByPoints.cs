/*
 * Each LateUpdate eases the mover's local z toward the highest z among the check points, measured
 * through the initial point's transform. The initial point's own local z is the floor.
 */
using UnityEngine;

public class MeshRaiserByPoints : MonoBehaviour
{
	public Transform mover;

	public Transform moverInitialPoint;

	public Transform[] pointsToCheck;

	public float moveSpeed = 2f;

	private float targetZ;

	private float initialZ;

	private int totalPointsToCheck;

	private Transform tempLocalTransform;

	private void Awake()
	{
		initialZ = moverInitialPoint.localPosition.z;
		totalPointsToCheck = pointsToCheck.Length;
	}

	private float ComputeMaxZ()
	{
		float b = initialZ;
		float num = 0f;
		for (int i = 0; i < totalPointsToCheck; i++)
		{
			num = moverInitialPoint.InverseTransformPoint(pointsToCheck[i].localPosition).z;
			if (num > b)
			{
				b = num;
			}
		}
		return b;
	}

	private void LateUpdate()
	{
		// The Lerp factor closes a fraction of the gap each frame. For example, 2 × 0.016 s moves
		// it about 3% of the way.
		mover.localPosition = new Vector3(mover.localPosition.x, mover.localPosition.y, Mathf.Lerp(mover.localPosition.z, ComputeMaxZ(), Time.deltaTime * moveSpeed));
	}
}
