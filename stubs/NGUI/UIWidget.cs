// Stand-in for NGUI's UIWidget: a rectangle of the UI with colour, alpha, and size (nothing is drawn).
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private int _width = 100;
	[SerializeField] private int _height = 100;

	private UIPanel _panel;

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public override float alpha
	{
		get { return _color.a; }
		set
		{
			Color c = _color;
			c.a = value;
			color = c;
		}
	}

	public int width
	{
		get { return _width; }
		set { _width = value; }
	}

	public int height
	{
		get { return _height; }
		set { _height = value; }
	}

	/// <summary>The panel this widget belongs to: the nearest one on this object or above it.</summary>
	public UIPanel panel
	{
		get
		{
			if (_panel == null)
			{
				_panel = NGUITools.FindInParents<UIPanel>(gameObject);
			}
			return _panel;
		}
	}

	/// <summary>The widget is centred on its transform.</summary>
	public override Vector3[] worldCorners
	{
		get { return CornersAround(cachedTransform, Vector2.zero, _width, _height); }
	}

	/// <summary>The widget's rectangle in the local space of the given transform.</summary>
	public Bounds CalculateBounds(Transform relativeParent)
	{
		Vector3[] corners = worldCorners;
		Bounds b = new Bounds(ToLocal(relativeParent, corners[0]), Vector3.zero);
		for (int i = 1; i < 4; ++i)
		{
			b.Encapsulate(ToLocal(relativeParent, corners[i]));
		}
		return b;
	}

	private Vector3 ToLocal(Transform relativeParent, Vector3 world)
	{
		return relativeParent != null ? relativeParent.InverseTransformPoint(world) : cachedTransform.InverseTransformPoint(world);
	}

	/// <summary>Asks for the widget to be rebuilt; nothing is drawn here, so nothing is rebuilt.</summary>
	public virtual void MarkAsChanged()
	{
	}
}
