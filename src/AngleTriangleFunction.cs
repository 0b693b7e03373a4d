using System;
using AForge.Fuzzy;

/// <summary>
/// Fuzzy membership of an angle in degrees (0 to 360) around a centre angle: 1 at the centre,
/// falling to 0 at halfWidth degrees either side, measured around the circle, so a set centred on
/// 0 also takes in angles just below 360.
/// </summary>
public class AngleTriangleFunction : IMembershipFunction
{
	private readonly float _centre;
	private readonly float _halfWidth;

	public AngleTriangleFunction(float centre, float halfWidth)
	{
		_centre = centre;
		_halfWidth = halfWidth;
	}

	public float LeftLimit
	{
		get { return 0f; }
	}

	public float RightLimit
	{
		get { return 360f; }
	}

	public float GetMembership(float x)
	{
		if (_halfWidth <= 0 || float.IsNaN(x) || float.IsInfinity(x) || x < -360f || x > 720f)
		{
			return 0f;
		}

		float difference = Math.Abs(x - _centre) % 360f;
		if (difference > 180f)
		{
			difference = 360f - difference;
		}
		return Math.Max(0f, 1f - difference / _halfWidth);
	}
}
