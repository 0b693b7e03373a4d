// Stands in for AForge.Fuzzy's TrapezoidalFunction: a trapezoid, triangle or shoulder membership function.
using System;

namespace AForge.Fuzzy
{
	public class TrapezoidalFunction : IMembershipFunction
	{
		public enum EdgeType
		{
			Left,
			Right
		}

		// Corners of the trapezoid: membership rises from m1 to m2, stays at max up to m3 and falls to m4.
		private readonly float _m1;
		private readonly float _m2;
		private readonly float _m3;
		private readonly float _m4;
		private readonly float _max;
		private readonly float _min;
		// Shoulders keep their top value past the open edge.
		private readonly bool _openLeft;
		private readonly bool _openRight;

		public TrapezoidalFunction(float m1, float m2, float m3, float m4, float max, float min)
		{
			if (m1 > m2 || m2 > m3 || m3 > m4)
			{
				throw new ArgumentException("Trapezoid corners must be in ascending order.");
			}
			_m1 = m1;
			_m2 = m2;
			_m3 = m3;
			_m4 = m4;
			_max = max;
			_min = min;
		}

		public TrapezoidalFunction(float m1, float m2, float m3, float m4) : this(m1, m2, m3, m4, 1f, 0f)
		{
		}

		/// <summary>
		/// A triangle peaking at m2.
		/// </summary>
		public TrapezoidalFunction(float m1, float m2, float m3, float max, float min) : this(m1, m2, m2, m3, max, min)
		{
		}

		public TrapezoidalFunction(float m1, float m2, float m3) : this(m1, m2, m2, m3, 1f, 0f)
		{
		}

		/// <summary>
		/// A shoulder: Left is full up to m1 and falls to m2; Right rises from m1 and is full from m2 on.
		/// </summary>
		public TrapezoidalFunction(float m1, float m2, float max, float min, EdgeType edge) : this(m1, m1, m2, m2, max, min)
		{
			if (edge == EdgeType.Left)
			{
				_m1 = float.NegativeInfinity;
				_m2 = float.NegativeInfinity;
				_m3 = m1;
				_m4 = m2;
				_openLeft = true;
			}
			else
			{
				_m1 = m1;
				_m2 = m2;
				_m3 = float.PositiveInfinity;
				_m4 = float.PositiveInfinity;
				_openRight = true;
			}
		}

		public TrapezoidalFunction(float m1, float m2, EdgeType edge) : this(m1, m2, 1f, 0f, edge)
		{
		}

		public float LeftLimit
		{
			get { return _openLeft ? _m3 : _m1; }
		}

		public float RightLimit
		{
			get { return _openRight ? _m2 : _m4; }
		}

		public float GetMembership(float x)
		{
			if (x < _m1 || x > _m4)
			{
				return _min;
			}
			if (x >= _m2 && x <= _m3)
			{
				return _max;
			}
			if (x < _m2)
			{
				return _min + (_max - _min) * (x - _m1) / (_m2 - _m1);
			}
			return _min + (_max - _min) * (_m4 - x) / (_m4 - _m3);
		}
	}
}
