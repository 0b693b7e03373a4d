// Stand-in for UnityEngine.Plane: a plane as unit normal and distance from the origin.
namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 _normal;
		private float _distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -Vector3.Dot(_normal, inPoint);
		}

		public Vector3 normal { get { return _normal; } set { _normal = value; } }

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(_normal, point) + _distance;
		}

		public bool GetSide(Vector3 point)
		{
			return GetDistanceToPoint(point) > 0f;
		}
	}
}
