// Stand-in for NGUI's NGUIMath: bounds of widgets.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>The bounds of every active widget under the transform (itself included), in its local space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		if (trans == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		for (int i = 0; i < widgets.Length; ++i)
		{
			if (!widgets[i].enabled)
			{
				continue;
			}
			Bounds wb = widgets[i].CalculateBounds(trans);
			if (any)
			{
				b.Encapsulate(wb);
			}
			else
			{
				b = wb;
				any = true;
			}
		}
		return b;
	}
}
