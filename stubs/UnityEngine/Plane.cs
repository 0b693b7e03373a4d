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

		public Plane(Vector3 inNormal, float d)
		{
			_normal = inNormal.normalized;
			_distance = d;
		}

		public Vector3 normal { get { return _normal; } set { _normal = value; } }
		public float distance { get { return _distance; } set { _distance = value; } }

		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(_normal, point) + _distance;
		}

		public bool GetSide(Vector3 point)
		{
			return GetDistanceToPoint(point) > 0f;
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, _normal);
			float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
