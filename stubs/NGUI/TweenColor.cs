// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	private UIWidget _widget;

	public Color value
	{
		get
		{
			UIWidget widget = Target();
			return widget != null ? widget.color : Color.white;
		}
		set
		{
			UIWidget widget = Target();
			if (widget != null)
			{
				widget.color = value;
			}
		}
	}

	private UIWidget Target()
	{
		if (_widget == null)
		{
			_widget = GetComponent<UIWidget>();
		}
		return _widget;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>Tweens the object's widget from its current colour to the given one.</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant();
		return comp;
	}
}
