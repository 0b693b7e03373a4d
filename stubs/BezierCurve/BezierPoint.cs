// Stands in for the Bezier Curve Editor's BezierPoint: an anchor of a curve, with two handles held relative to it.
using UnityEngine;

public class BezierPoint : MonoBehaviour
{
	/// <summary>
	/// The handle towards the previous point, in this point's local space.
	/// </summary>
	public Vector3 handle1;

	/// <summary>
	/// The handle towards the next point, in this point's local space.
	/// </summary>
	public Vector3 handle2;

	public Vector3 position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public Vector3 globalHandle1
	{
		get { return transform.TransformPoint(handle1); }
		set { handle1 = transform.InverseTransformPoint(value); }
	}

	public Vector3 globalHandle2
	{
		get { return transform.TransformPoint(handle2); }
		set { handle2 = transform.InverseTransformPoint(value); }
	}
}
