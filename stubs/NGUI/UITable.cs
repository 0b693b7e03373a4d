// Stand-in for NGUI's UITable: lays its children out in rows and columns sized by their widgets.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	/// <summary>Children in a row before the next row starts; 0 puts all in one row.</summary>
	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	/// <summary>Set to reposition on the next Update.</summary>
	public bool repositionNow;

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>Places the children left to right, then top to bottom; each column is as wide and each row as tall as its largest child.</summary>
	public virtual void Reposition()
	{
		Transform t = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
			{
				list.Add(child);
			}
		}
		int cols = columns > 0 ? Mathf.Min(columns, list.Count) : list.Count;
		int rows = cols > 0 ? (list.Count + cols - 1) / cols : 0;
		Bounds[] bounds = new Bounds[list.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for (int i = 0; i < list.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; ++c)
			{
				int i = r * cols + c;
				Bounds b = bounds[i];
				// The child's widgets start at the cell's top-left corner.
				float z = list[i].localPosition.z;
				list[i].localPosition = new Vector3(x + padding.x - b.min.x, y - padding.y - b.max.y, z);
				x += colWidth[c] + padding.x * 2f;
			}
			y -= rowHeight[r] + padding.y * 2f;
		}
	}
}
