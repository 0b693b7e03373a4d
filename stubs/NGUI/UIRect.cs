// Stand-in for NGUI's UIRect: the shared base of widgets and panels (cached object, transform, alpha, corners).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public GameObject cachedGameObject
	{
		get { return gameObject; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}

	public abstract float alpha { get; set; }

	/// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>The corners of a w by h rectangle centred on the given transform, offset by the given centre.</summary>
	protected static Vector3[] CornersAround(Transform t, Vector2 center, float w, float h)
	{
		float x0 = center.x - w * 0.5f;
		float x1 = center.x + w * 0.5f;
		float y0 = center.y - h * 0.5f;
		float y1 = center.y + h * 0.5f;
		return new Vector3[]
		{
			t.TransformPoint(new Vector3(x0, y0, 0f)),
			t.TransformPoint(new Vector3(x0, y1, 0f)),
			t.TransformPoint(new Vector3(x1, y1, 0f)),
			t.TransformPoint(new Vector3(x1, y0, 0f))
		};
	}
}
