// Stand-in for NGUI's NGUITools: hierarchy helpers and the clipboard.
using UnityEngine;

public static class NGUITools
{
	/// <summary>Kept in memory: there is no system clipboard here.</summary>
	public static string clipboard { get; set; }

	/// <summary>The first component of type T on the object or on one of its parents.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	/// <summary>Puts the object and all its children on the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		if (go == null)
		{
			return;
		}
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			SetLayer(t.GetChild(i).gameObject, layer);
		}
	}
}
