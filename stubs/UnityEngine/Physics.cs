// Stand-in for the engine's 3D physics: colliders and bodies keep what is set; no simulation, queries hit nothing.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// World-space box around the collider; a bare collider is a point at its transform.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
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
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get { return WorldBounds(center, Vector3.one * (radius * 2f)); }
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

		// There are no physics scenes here: every query misses.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
		{
			return new Collider[0];
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
		}
	}
}
