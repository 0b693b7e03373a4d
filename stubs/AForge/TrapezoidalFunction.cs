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

		// Membership rises from m1 to m2, is full up to m3 and falls to m4.
		private readonly float _m1;
		private readonly float _m2;
		private readonly float _m3;
		private readonly float _m4;

		public TrapezoidalFunction(float m1, float m2, float m3, float m4)
		{
			if (m1 > m2 || m2 > m3 || m3 > m4)
			{
				throw new ArgumentException("Trapezoid corners must be in ascending order.");
			}
			_m1 = m1;
			_m2 = m2;
			_m3 = m3;
			_m4 = m4;
		}

		/// <summary>
		/// A triangle peaking at m2.
		/// </summary>
		public TrapezoidalFunction(float m1, float m2, float m3) : this(m1, m2, m2, m3)
		{
		}

		/// <summary>
		/// A shoulder: Left is full up to m1 and falls to m2; Right rises from m1 and is full from m2 on.
		/// </summary>
		public TrapezoidalFunction(float m1, float m2, EdgeType edge)
			: this(edge == EdgeType.Left ? float.NegativeInfinity : m1, edge == EdgeType.Left ? float.NegativeInfinity : m2,
				edge == EdgeType.Left ? m1 : float.PositiveInfinity, edge == EdgeType.Left ? m2 : float.PositiveInfinity)
		{
		}

		public float GetMembership(float x)
		{
			if (x < _m1 || x > _m4)
			{
				return 0f;
			}
			if (x >= _m2 && x <= _m3)
			{
				return 1f;
			}
			if (x < _m2)
			{
				return (x - _m1) / (_m2 - _m1);
			}
			return (_m4 - x) / (_m4 - _m3);
		}
	}
}
