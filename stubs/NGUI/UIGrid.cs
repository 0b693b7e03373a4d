// Stand-in for NGUI's UIGrid: lays its children out in cells of a fixed size.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	/// <summary>Cells in a line before the next line starts; 0 puts all in one line.</summary>
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	/// <summary>Set to reposition on the next Update.</summary>
	public bool repositionNow;
	/// <summary>Order of the children when sorting is Custom, or when set while sorting is None.</summary>
	public Comparison<Transform> onCustomSort;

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

	/// <summary>The children to lay out, in layout order.</summary>
	public List<Transform> GetChildList()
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
		if (sorting == Sorting.Alphabetic)
		{
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		else if (onCustomSort != null && (sorting == Sorting.Custom || sorting == Sorting.None))
		{
			list.Sort(onCustomSort);
		}
		return list;
	}

	public virtual void Reposition()
	{
		ResetPosition(GetChildList());
	}

	/// <summary>Puts each child in its cell: along x then down for Horizontal, down then along x for Vertical.</summary>
	protected virtual void ResetPosition(List<Transform> list)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			int line = maxPerLine > 0 ? i / maxPerLine : 0;
			int inLine = maxPerLine > 0 ? i % maxPerLine : i;
			Transform t = list[i];
			float z = t.localPosition.z;
			if (arrangement == Arrangement.Horizontal)
			{
				t.localPosition = new Vector3(cellWidth * inLine, -cellHeight * line, z);
			}
			else
			{
				t.localPosition = new Vector3(cellWidth * line, -cellHeight * inLine, z);
			}
		}
	}
}
