// Stand-in for NGUI's AnimatedAlpha: puts its alpha (set by an animation or by code) on the widget or panel of its object.
using UnityEngine;

public class AnimatedAlpha : MonoBehaviour
{
	[Range(0f, 1f)]
	public float alpha = 1f;

	private UIRect _rect;

	private void OnEnable()
	{
		_rect = GetComponent<UIRect>();
		LateUpdate();
	}

	private void LateUpdate()
	{
		if (_rect != null)
		{
			_rect.alpha = alpha;
		}
	}
}
