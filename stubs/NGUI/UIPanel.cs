// Stand-in for NGUI's UIPanel: groups widgets under one alpha and an optional clip rectangle (nothing is drawn).
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
	}

	public Clipping clipping = Clipping.None;

	[SerializeField] private float _alpha = 1f;
	[SerializeField] private Vector4 _clipRange = Vector4.zero;
	[SerializeField] private Vector2 _clipOffset = Vector2.zero;

	public override float alpha
	{
		get { return _alpha; }
		set { _alpha = Mathf.Clamp01(value); }
	}

	public bool hasClipping
	{
		get { return clipping != Clipping.None; }
	}

	/// <summary>Centre (x, y) and size (z, w) of the clip rectangle, in the panel's local space.</summary>
	public Vector4 baseClipRegion
	{
		get { return _clipRange; }
		set { _clipRange = value; }
	}

	/// <summary>Moves the clip rectangle; scroll views move it against the panel's own position.</summary>
	public Vector2 clipOffset
	{
		get { return _clipOffset; }
		set { _clipOffset = value; }
	}

	/// <summary>The clip rectangle's corners, moved by the clip offset.</summary>
	public override Vector3[] worldCorners
	{
		get
		{
			Vector2 center = new Vector2(_clipRange.x + _clipOffset.x, _clipRange.y + _clipOffset.y);
			return CornersAround(cachedTransform, center, _clipRange.z, _clipRange.w);
		}
	}
}
