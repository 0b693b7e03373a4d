/*
 * Picks which control directional input moves to from this one. Every enabled instance registers
 * itself in a shared static list. Each direction first tries its explicitly assigned targets. If
 * none is active and the constraint allows that axis, Get searches the list for the nearest
 * visible control within a 45-degree cone. Centers are compared in screen space when a UI camera
 * covers the object's layer, otherwise in world space.
 */
using UnityEngine;

/// <summary>
/// Enhanced navigation script that can be attached to buttons and other controls.
/// </summary>

public class UINavigation : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances; OnEnable and OnDisable keep it to the currently enabled components,
	/// which are the candidates Get searches.
	/// </summary>
	static public BetterList<UINavigation> list = new BetterList<UINavigation>();

	public UIKeyNavigation.Constraint constraint = UIKeyNavigation.Constraint.None;
	public GameObject[] up;
	public GameObject[] down;
	public GameObject[] left;
	public GameObject[] right;

	/// <summary>
	/// Whether the object has a collider and it's enabled.
	/// </summary>

	public bool isColliderEnabled
	{
		get
		{
			// A disabled component or inactive object never counts. A 3D Collider, when present,
			// decides on its own before any 2D collider is checked.
			if (enabled && gameObject.activeInHierarchy)
			{
				var c = GetComponent<Collider>();
				if (c != null) return c.enabled;
				var c2 = GetComponent<Collider2D>();
				return (c2 != null && c2.enabled);
			}
			return false;
		}
	}

	protected virtual void OnEnable() { list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }

	static bool IsActive (GameObject go)
	{
		if (go && go.activeInHierarchy)
		{
			// A selectable widget's own enabled state takes precedence over any collider on the
			// same object.
			var selectable = go.GetComponent<UISelectableWidget>();
			if (selectable != null) return selectable.IsEnabled;

			var col = go.GetComponent<Collider>();
			if (col != null) return col.enabled;

			var col2D = go.GetComponent<Collider2D>();
			return (col2D != null && col2D.enabled);
		}
		return false;
	}

	public GameObject Get (Vector3 myDir, float x = 1f, float y = 1f)
	{
		var myTrans = transform;
		// The direction is turned from local to world space, so rotated panels navigate along
		// their own axes.
		myDir = myTrans.TransformDirection(myDir);

		var myCenter = GetCenter(gameObject);
		var best = float.MaxValue;
		GameObject retVal = null;

		for (int i = 0, imax = list.size; i < imax; ++i)
		{
			var non = list[i];
			if (non == this || non.constraint == UIKeyNavigation.Constraint.Explicit || !non.isColliderEnabled) continue;

			// Ignore invisible objects
			var w = non.GetComponent<UIWidget>();
			// Fully transparent widgets are skipped even when their colliders are enabled.
			if (w != null && w.alpha == 0f) continue;

			Vector3 dir = GetCenter(non.gameObject) - myCenter;
			float dot = Vector3.Dot(myDir, dir.normalized);
			// 0.707 is about cos 45°, so only candidates within 45 degrees either side of the
			// requested direction are kept.
			if (dot < 0.707f) continue;

			// Back in local space, the off-axis component is weighted. For left/right y is
			// doubled, so a target 100 right and 50 up scores 100²+100²=20000 rather than 12500,
			// which favours controls in the same row.
			dir = myTrans.InverseTransformDirection(dir);
			dir.x *= x;
			dir.y *= y;
			float mag = dir.sqrMagnitude;
			// Only strictly farther candidates are skipped, so on a tie the later list entry wins.
			if (mag > best) continue;

			best = mag;
			retVal = non.gameObject;
		}
		return retVal;
	}

	protected static Vector3 GetCenter (GameObject go)
	{
		var w = go.GetComponent<UIWidget>();
		var uic = UICamera.FindCameraForLayer(go.layer);

		if (uic != null)
		{
			// Corners 0 and 2 are opposite corners of the widget, so their midpoint is its center.
			// z is zeroed so only screen position matters.
			Vector3 pos = (w != null) ? (w.worldCorners[0] + w.worldCorners[2]) * 0.5f : go.transform.position;
			pos = uic.cachedCamera.WorldToScreenPoint(pos);
			pos.z = 0f;
			return pos;
		}
		if (w != null)
		{
            var worldCorners = w.worldCorners;
            return (worldCorners[0] + worldCorners[2]) * 0.5f;
		}
		return go.transform.position;
	}

	GameObject GetFirstActive (GameObject[] arr)
	{
		if (arr != null)
		{
			for (int i = 0, imax = arr.Length; i < imax; ++i)
			{
				var go = arr[i];
				if (IsActive(go)) return go;
			}
		}
		return null;
	}

	/// <summary>
	/// Get the object to the right of this one.
	/// </summary>

	public GameObject GetRight ()
	{
		var go = GetFirstActive(right);
		if (go) return go;
		// Vertical and Explicit constraints block the geometric fallback for horizontal moves;
		// explicitly listed targets still apply.
		if (constraint == UIKeyNavigation.Constraint.Vertical || constraint == UIKeyNavigation.Constraint.Explicit) return null;
		return Get(Vector3.right, 1f, 2f);
	}

	/// <summary>
	/// Get the object to the left of this one.
	/// </summary>

	public GameObject GetLeft ()
	{
		var go = GetFirstActive(left);
		if (go) return go;
		if (constraint == UIKeyNavigation.Constraint.Vertical || constraint == UIKeyNavigation.Constraint.Explicit) return null;
		return Get(Vector3.left, 1f, 2f);
	}

	/// <summary>
	/// Get the object that's above this one.
	/// </summary>

	public GameObject GetUp ()
	{
		var go = GetFirstActive(up);
		if (go) return go;
		// Horizontal and Explicit constraints block the geometric fallback for vertical moves, and
		// the x axis is weighted instead.
		if (constraint == UIKeyNavigation.Constraint.Horizontal || constraint == UIKeyNavigation.Constraint.Explicit) return null;
		return Get(Vector3.up, 2f, 1f);
	}

	/// <summary>
	/// Get the object that's below this one.
	/// </summary>
	public GameObject GetDown ()
	{
		var go = GetFirstActive(down);
		if (go) return go;
		if (constraint == UIKeyNavigation.Constraint.Horizontal || constraint == UIKeyNavigation.Constraint.Explicit) return null;
		return Get(Vector3.down, 2f, 1f);
	}
}
