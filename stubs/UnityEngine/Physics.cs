// Stand-in for the engine's 3D physics: colliders and bodies keep what is set; no simulation; rays and boxes are tested
// against the enabled box and sphere colliders of the loaded scenes.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		// Every collider made, for the queries; destroyed ones are dropped as the queries meet them.
		internal static readonly List<Collider> All = new List<Collider>();

		public Collider()
		{
			All.Add(this);
		}

		public bool enabled { get; set; } = true;

		// World-space box around the collider; a bare collider is a point at its transform.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		// Where a ray from origin along the unit direction enters the collider; a bare collider is never entered.
		internal virtual bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}

		internal virtual bool OverlapsBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
		{
			return false;
		}

		protected Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
		{
			Vector3 scale = transform.lossyScale;
			Vector3 size = new Vector3(Mathf.Abs(localSize.x * scale.x), Mathf.Abs(localSize.y * scale.y), Mathf.Abs(localSize.z * scale.z));
			return new Bounds(transform.TransformPoint(localCenter), size);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return WorldBounds(center, size); }
		}

		// The slab test in the box's own space, where the ray's parameter is still its world distance.
		internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			Vector3 o = transform.InverseTransformPoint(origin) - center;
			Vector3 d = transform.InverseTransformPoint(origin + direction) - center - o;
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			int axis = 0;
			distance = 0f;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float half = Mathf.Abs(size[i]) * 0.5f;
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < -half || o[i] > half)
					{
						return false;
					}
					continue;
				}
				float t1 = (-half - o[i]) / d[i];
				float t2 = (half - o[i]) / d[i];
				if (Mathf.Min(t1, t2) > enter)
				{
					enter = Mathf.Min(t1, t2);
					axis = i;
				}
				exit = Mathf.Min(exit, Mathf.Max(t1, t2));
			}
			if (enter < 0f || enter > exit)
			{
				return false;
			}
			Vector3 local = Vector3.zero;
			local[axis] = d[axis] > 0f ? -1f : 1f;
			distance = enter;
			normal = (transform.rotation * local).normalized;
			return true;
		}

		// Separating axes of two oriented boxes: the faces of each and the cross products of their edges.
		internal override bool OverlapsBox(Vector3 boxCenter, Vector3 halfExtents, Quaternion orientation)
		{
			Bounds own = bounds;
			Quaternion rotation = transform.rotation;
			Vector3[] axesA = { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
			Vector3[] axesB = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
			Vector3 between = boxCenter - own.center;
			List<Vector3> axes = new List<Vector3>(axesA);
			axes.AddRange(axesB);
			foreach (Vector3 a in axesA)
			{
				foreach (Vector3 b in axesB)
				{
					axes.Add(Vector3.Cross(a, b));
				}
			}
			foreach (Vector3 axis in axes)
			{
				if (axis.sqrMagnitude < 1e-9f)
				{
					continue;
				}
				float reach = 0f;
				for (int i = 0; i < 3; i++)
				{
					reach += own.extents[i] * Mathf.Abs(Vector3.Dot(axesA[i], axis)) + halfExtents[i] * Mathf.Abs(Vector3.Dot(axesB[i], axis));
				}
				if (Mathf.Abs(Vector3.Dot(between, axis)) > reach)
				{
					return false;
				}
			}
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get { return WorldBounds(center, Vector3.one * (radius * 2f)); }
		}

		private float WorldRadius
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
			}
		}

		internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center);
			Vector3 toOrigin = origin - c;
			float r = WorldRadius;
			float b = Vector3.Dot(toOrigin, direction);
			float disc = b * b - (toOrigin.sqrMagnitude - r * r);
			distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
			normal = (origin + direction * distance - c).normalized;
			return disc >= 0f && distance >= 0f;
		}

		// The box's nearest point to the sphere's centre lies within the radius.
		internal override bool OverlapsBox(Vector3 boxCenter, Vector3 halfExtents, Quaternion orientation)
		{
			Vector3 local = Quaternion.Inverse(orientation) * (transform.TransformPoint(center) - boxCenter);
			Vector3 nearest = new Vector3(Mathf.Clamp(local.x, -halfExtents.x, halfExtents.x), Mathf.Clamp(local.y, -halfExtents.y, halfExtents.y), Mathf.Clamp(local.z, -halfExtents.z, halfExtents.z));
			return (local - nearest).sqrMagnitude <= WorldRadius * WorldRadius;
		}
	}

	public class CharacterController : Collider
	{
	}

	// Stand-in for UnityEngine.Collider2D: a 2D collider that keeps its enabled state.
	public class Collider2D : Behaviour
	{
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }

		// Changes the velocities as the force mode says; nothing moves the body afterwards.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (!isKinematic)
			{
				velocity += VelocityChange(force, mode);
			}
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (!isKinematic)
			{
				angularVelocity += VelocityChange(torque, mode);
			}
		}

		private Vector3 VelocityChange(Vector3 v, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
				case ForceMode.Impulse: return v / mass;
				default: return v;
			}
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		// The nearest collider the ray enters within maxDistance; one that holds the origin is not hit, as in the engine.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			bool hit = false;
			foreach (Collider collider in Colliders(layerMask))
			{
				float distance;
				Vector3 normal;
				if (collider.Raycast(origin, direction, out distance, out normal) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
				{
					hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance, collider = collider };
					hit = true;
				}
			}
			return hit;
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider collider in Colliders(layerMask))
			{
				if (collider.OverlapsBox(center, halfExtents, orientation))
				{
					found.Add(collider);
				}
			}
			return found.ToArray();
		}

		// The enabled colliders of active objects in the loaded scenes, on the mask's layers.
		private static List<Collider> Colliders(int layerMask)
		{
			List<Collider> found = new List<Collider>();
			for (int i = Collider.All.Count - 1; i >= 0; i--)
			{
				Collider collider = Collider.All[i];
				if (collider.IsDead)
				{
					Collider.All.RemoveAt(i);
				}
				else if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0 && collider.gameObject.activeInHierarchy)
				{
					found.Add(collider);
				}
			}
			// In the order they were made.
			found.Reverse();
			return found;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
		}
	}
}
