// Stand-in for UnityEngine.Rect: an axis-aligned 2D rectangle.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		[SerializeField]
		private float _x;
		[SerializeField]
		private float _y;
		[SerializeField]
		private float _width;
		[SerializeField]
		private float _height;

		public Rect(float x, float y, float width, float height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		/// <summary>
		/// The edges are ordered here, so a negative width keeps xMin below xMax. Unity instead
		/// returns x and x + width exactly as they are.
		/// </summary>
		public float xMin { get { return Math.Min(_x, _x + _width); } }
		public float xMax { get { return Math.Max(_x, _x + _width); } }
		public float yMin { get { return Math.Min(_y, _y + _height); } }
		public float yMax { get { return Math.Max(_y, _y + _height); } }

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Overlaps(Rect other)
		{
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}

		public bool Equals(Rect other) { return _x.Equals(other._x) && _y.Equals(other._y) && _width.Equals(other._width) && _height.Equals(other._height); }
		public override bool Equals(object other) { return other is Rect && Equals((Rect)other); }
		public override int GetHashCode() { return _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1); }

		public override string ToString()
		{
			return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _width, _height);
		}
	}
}
