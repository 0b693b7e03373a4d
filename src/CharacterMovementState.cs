/*
 * Holds a character's per-frame collision, ground and slope results, plus the ray origins derived
 * from its collider bounds. Reset first rebuilds the ray origins. It then copies the grounded
 * flag, ground object and slope angle into their previous-frame fields and clears the per-frame
 * results, so new raycasts can fill them again. RayOverlap and DrawOverlap both read the
 * OverlapLeft and OverlapRight triangles, which are set outside this class at the two bottom
 * corners.
 */
using UnityEngine;

public class CharacterMovementState
{
	public bool IsCollidingRight { get; set; }

	public bool IsCollidingLeft { get; set; }

	public bool IsCollidingAbove { get; set; }

	public bool IsCollidingBelow { get; set; }

	public bool OnAMovingPlatform { get; set; }

	public bool IsClimbingSlope { get; set; }

	public bool IsDescendingSlope { get; set; }

	public float SlopeAngle { get; set; }

	public float SlopeAngleOld { get; set; }

	/// <summary>
	/// Alias of IsCollidingBelow, so grounding can only change through that property.
	/// </summary>
	public bool IsGrounded {
		get{ return IsCollidingBelow; }
	}

	public GameObject GroundObject { get; set; }

	public GameObject LastGroundObject { get; set; }

	public GameObject GroundObjectPreviousFrame { get; set; }

	public bool WasGroundedLastFrame { get; set; }

	public bool IsBouncing { get; set; }

	public bool AirApexReached { get; set; }

	public Vector3 AirApexPosition { get; set; }

	public bool OnPlatformEdgeLeft { get; set; }

	public bool OnPlatformEdgeRight { get; set; }

	public bool OnMovingPlatform { get; set; }

	public MovingPlatform MovingPlatform { get; set; }

	public bool OnLedgeGrab { get; set; }

	public LedgeGrabAnchorPoint LedgeGrabPoint { get; set; }

	public Vector2 RayTopLeft {
		get;
		private set;
	}

	public Vector2 RayTopRight {
		get;
		private set;
	}

	public Vector2 RayBottomLeft {
		get;
		private set;
	}

	public Vector2 RayBottomCenter {
		get;
		private set;
	}

	public Vector2 RayBottomRight {
		get;
		private set;
	}

	public float HorizontalRaySize {
		get;
		private set;
	}

	public bool GroundRayConnected { get; set; }

	public RaycastHit GroundHitInfo { get; set; }

	public float GroundSlopeAngle { get; set; }

	public bool LeftRayConnected { get; set; }

	public Vector2 OverlapLeft { get; set; }

	public float LeftRaySlopeAngle { get; set; }

	public Vector3 LeftRayHitPoint { get; set; }

	public Collider LeftRayHitCollider { get; set; }

	public bool RightRayConnected { get; set; }

	public Vector2 OverlapRight { get; set; }

	public float RightRaySlopeAngle { get; set; }

	public Vector3 RightRayHitPoint { get; set; }

	public Collider RightRayHitCollider { get; set; }

	/// <summary>
	/// Starts grounded, so the first Reset records WasGroundedLastFrame as true.
	/// </summary>
	public CharacterMovementState ()
	{
		IsCollidingBelow = true;
	}

	/// <summary>
	/// The previous-frame fields must be copied before their sources are cleared. Otherwise they
	/// would read false, null and 0 every frame.
	/// </summary>
	public void Reset (Bounds bounds, float skinWidth) {
		UpdateRayCastPositions (bounds, skinWidth);
		WasGroundedLastFrame = IsCollidingBelow;
		IsCollidingAbove = IsCollidingRight = IsCollidingLeft = IsCollidingBelow = false;
		GroundObjectPreviousFrame = GroundObject;
		GroundObject = null;
		GroundRayConnected = false;
		IsDescendingSlope = IsClimbingSlope = false;
		SlopeAngleOld = SlopeAngle;
		SlopeAngle = 0f;

		RightRayConnected = LeftRayConnected = false;
		LeftRayHitCollider = RightRayHitCollider = null;
		OverlapLeft = OverlapRight = Vector2.zero;
		LeftRaySlopeAngle = RightRaySlopeAngle = 0f;
	}

	public void UpdateRayCastPositions (Bounds bounds, float skinWidth) {
		// Uses the unshrunk half width plus the skin. For example, extents.x 0.5 and skin 0.02
		// give 0.52.
		HorizontalRaySize = skinWidth + bounds.extents.x;
		// Bounds is a struct passed by value, so the caller's bounds stay unchanged. A negative
		// Expand shrinks the box by skinWidth on each side, so a width of 1 with skin 0.02 becomes
		// 0.96.
		bounds.Expand (-2f * skinWidth);
		Vector3 size = bounds.size;
		size.z = 0f;
		bounds.size = size;
	
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;

		RayBottomLeft = new Vector2 (min.x, min.y);
		RayBottomRight = new Vector2 (max.x, min.y);
		RayBottomCenter = (RayBottomLeft + RayBottomRight) / 2;

		RayTopLeft = new Vector2 (min.x, max.y);
		RayTopRight = new Vector2 (max.x, max.y);
	}

	/// <summary>
	/// An origin on the left edge counts as overlapped if its height above the corner is at most
	/// OverlapLeft.y. An origin on the bottom edge counts if its distance from the corner is under
	/// OverlapLeft.x. The right corner is mirrored, measured leftward. Floats are compared exactly,
	/// so only origins built from these same coordinates match. Example: with OverlapLeft (0.3,
	/// 0.2), an origin 0.1 above RayBottomLeft gives 0.1 ≤ 0.2, so true.
	/// </summary>
	public bool RayOverlap(Vector2 rayOrigin) {
		if (OverlapLeft != Vector2.zero) {
			if (rayOrigin.x == RayBottomLeft.x) {
				if ((rayOrigin.y - RayBottomLeft.y) <= OverlapLeft.y) {
					return true;
				}
			}
			if (rayOrigin.y == RayBottomLeft.y) {
				if ((rayOrigin.x - RayBottomLeft.x) < OverlapLeft.x) {
					return true;
				}
			}
		}
		if (OverlapRight != Vector2.zero) {
			if (rayOrigin.x == RayBottomRight.x) {
				if ((rayOrigin.y - RayBottomRight.y) <= OverlapRight.y) {
					return true;
				}
			}
			if (rayOrigin.y == RayBottomRight.y) {
				if ((RayBottomRight.x - rayOrigin.x) <= OverlapRight.x) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Draws each non-zero overlap as a cyan triangle from its bottom corner, with one leg inward
	/// along the bottom and one up the side.
	/// </summary>
	public void DrawOverlap() {
		if (OverlapLeft != Vector2.zero) {
			Vector2 down = new Vector2 (RayBottomLeft.x + OverlapLeft.x, RayBottomLeft.y);
			Vector2 up = new Vector2 (RayBottomLeft.x, RayBottomLeft.y + OverlapLeft.y);
			NordevexTools.DebugDrawTriangle (RayBottomLeft, down, up, Color.cyan);
		}
		if (OverlapRight != Vector2.zero) {
			Vector2 down = new Vector2 (RayBottomRight.x - OverlapRight.x, RayBottomRight.y);
			Vector2 up = new Vector2 (RayBottomRight.x, RayBottomRight.y + OverlapRight.y);
			NordevexTools.DebugDrawTriangle (RayBottomRight, down, up, Color.cyan);
		}
	}
}
