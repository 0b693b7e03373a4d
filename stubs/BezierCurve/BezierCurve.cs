// Stands in for the Bezier Curve Editor's BezierCurve: a chain of cubic Bezier segments through its child points.
using System;
using UnityEngine;

public class BezierCurve : MonoBehaviour
{
	// Samples per segment when measuring length.
	private const int LengthSamples = 20;

	private BezierPoint[] _points;

	/// <summary>
	/// Total arc length over all segments, measured from the points as they are now.
	/// </summary>
	public float length
	{
		get
		{
			BezierPoint[] points = GetPoints();
			float total = 0f;
			for (int i = 0; i < points.Length - 1; i++)
			{
				total += SegmentLength(points[i], points[i + 1]);
			}
			return total;
		}
	}

	/// <summary>
	/// Forgets the points found so far, so points added or removed since are picked up.
	/// </summary>
	public void SetDirty()
	{
		_points = null;
	}

	/// <summary>
	/// The point a fraction t (0 to 1) of the way along the curve, segments weighted by their length.
	/// </summary>
	public Vector3 GetPointAt(float t)
	{
		BezierPoint[] points = GetPoints();
		if (points.Length == 0)
		{
			throw new InvalidOperationException("The curve '" + name + "' has no points.");
		}
		if (points.Length == 1 || t <= 0f)
		{
			return points[0].position;
		}
		if (t >= 1f)
		{
			return points[points.Length - 1].position;
		}
		float[] lengths = new float[points.Length - 1];
		float total = 0f;
		for (int i = 0; i < lengths.Length; i++)
		{
			lengths[i] = SegmentLength(points[i], points[i + 1]);
			total += lengths[i];
		}
		if (total <= 0f)
		{
			return points[0].position;
		}
		float distance = t * total;
		for (int i = 0; i < lengths.Length; i++)
		{
			if (distance <= lengths[i] || i == lengths.Length - 1)
			{
				float local = lengths[i] > 0f ? Mathf.Clamp01(distance / lengths[i]) : 0f;
				return GetPoint(points[i], points[i + 1], local);
			}
			distance -= lengths[i];
		}
		return points[points.Length - 1].position;
	}

	private BezierPoint[] GetPoints()
	{
		if (_points == null)
		{
			_points = GetComponentsInChildren<BezierPoint>(true);
		}
		return _points;
	}

	private static Vector3 GetPoint(BezierPoint from, BezierPoint to, float t)
	{
		Vector3 p0 = from.position;
		Vector3 p1 = from.globalHandle2;
		Vector3 p2 = to.globalHandle1;
		Vector3 p3 = to.position;
		float u = 1f - t;
		return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
	}

	private static float SegmentLength(BezierPoint from, BezierPoint to)
	{
		float total = 0f;
		Vector3 previous = from.position;
		for (int i = 1; i <= LengthSamples; i++)
		{
			Vector3 next = GetPoint(from, to, (float)i / LengthSamples);
			total += (next - previous).magnitude;
			previous = next;
		}
		return total;
	}
}
