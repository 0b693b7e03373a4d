// Stand-in for NGUI's TweenAlpha: tweens the alpha of the widget or panel on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIRect _rect;

	public float value
	{
		get
		{
			UIRect rect = Target();
			return rect != null ? rect.alpha : 1f;
		}
		set
		{
			UIRect rect = Target();
			if (rect != null)
			{
				rect.alpha = value;
			}
		}
	}

	private UIRect Target()
	{
		if (_rect == null)
		{
			_rect = GetComponent<UIRect>();
		}
		return _rect;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}
}
