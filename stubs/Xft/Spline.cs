// Stands in for Xft's Spline: a Catmull-Rom curve through control points, each with a normal, sampled by length.
using System.Collections.Generic;
using UnityEngine;

namespace Xft
{
	public class SplineControlPoint
	{
		public Vector3 Position;

		public Vector3 Normal;
	}

	public class Spline
	{
		/// <summary>
		/// Samples over the whole curve when measuring its length.
		/// </summary>
		public int Granularity = 20;

		private readonly List<SplineControlPoint> _controlPoints = new List<SplineControlPoint>();
		// Length of each segment between neighbouring control points, and their sum, as of RefreshSpline.
		private float[] _segmentLengths = new float[0];
		private float _length;

		public List<SplineControlPoint> ControlPoints
		{
			get { return _controlPoints; }
		}

		public SplineControlPoint AddControlPoint(Vector3 position, Vector3 normal)
		{
			SplineControlPoint point = new SplineControlPoint { Position = position, Normal = normal };
			_controlPoints.Add(point);
			return point;
		}

		public void Clear()
		{
			_controlPoints.Clear();
			_segmentLengths = new float[0];
			_length = 0f;
		}

		/// <summary>
		/// Measures the curve again after its control points moved.
		/// </summary>
		public void RefreshSpline()
		{
			int segments = Mathf.Max(0, _controlPoints.Count - 1);
			_segmentLengths = new float[segments];
			_length = 0f;
			if (segments == 0)
			{
				return;
			}
			int samples = Mathf.Max(1, Granularity / segments);
			for (int i = 0; i < segments; i++)
			{
				Vector3 previous = _controlPoints[i].Position;
				float segmentLength = 0f;
				for (int s = 1; s <= samples; s++)
				{
					Vector3 next = Interpolate(i, (float)s / samples);
					segmentLength += (next - previous).magnitude;
					previous = next;
				}
				_segmentLengths[i] = segmentLength;
				_length += segmentLength;
			}
		}

		/// <summary>
		/// The point a fraction t (0 to 1) of the measured length along the curve.
		/// </summary>
		public Vector3 InterpolateByLen(float t)
		{
			int segment;
			float local;
			Locate(t, out segment, out local);
			if (segment < 0)
			{
				return _controlPoints.Count > 0 ? _controlPoints[0].Position : Vector3.zero;
			}
			return Interpolate(segment, local);
		}

		public Vector3 InterpolateNormalByLen(float t)
		{
			int segment;
			float local;
			Locate(t, out segment, out local);
			if (segment < 0)
			{
				return _controlPoints.Count > 0 ? _controlPoints[0].Normal : Vector3.zero;
			}
			return Vector3.Lerp(_controlPoints[segment].Normal, _controlPoints[segment + 1].Normal, local);
		}

		private void Locate(float t, out int segment, out float local)
		{
			segment = -1;
			local = 0f;
			if (_segmentLengths.Length == 0 || _segmentLengths.Length != _controlPoints.Count - 1)
			{
				return;
			}
			float distance = Mathf.Clamp01(t) * _length;
			for (int i = 0; i < _segmentLengths.Length; i++)
			{
				if (distance <= _segmentLengths[i] || i == _segmentLengths.Length - 1)
				{
					segment = i;
					local = _segmentLengths[i] > 0f ? Mathf.Clamp01(distance / _segmentLengths[i]) : 0f;
					return;
				}
				distance -= _segmentLengths[i];
			}
		}

		// Catmull-Rom between control points i and i + 1; the end points stand in for missing neighbours.
		private Vector3 Interpolate(int i, float t)
		{
			Vector3 p0 = _controlPoints[Mathf.Max(0, i - 1)].Position;
			Vector3 p1 = _controlPoints[i].Position;
			Vector3 p2 = _controlPoints[i + 1].Position;
			Vector3 p3 = _controlPoints[Mathf.Min(_controlPoints.Count - 1, i + 2)].Position;
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}
	}
}
