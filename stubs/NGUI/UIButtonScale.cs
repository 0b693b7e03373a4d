// Stand-in for NGUI's UIButtonScale: scales its target while the button is hovered or pressed.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	private Vector3 _scale;
	private bool _ready;
	private bool _hovered;

	private void Start()
	{
		if (tweenTarget == null)
		{
			tweenTarget = transform;
		}
		_scale = tweenTarget.localScale;
		_ready = true;
	}

	private void OnDisable()
	{
		if (_ready && tweenTarget != null)
		{
			tweenTarget.localScale = _scale;
		}
	}

	private void OnPress(bool isPressed)
	{
		Apply(isPressed ? Vector3.Scale(_scale, pressed) : (_hovered ? Vector3.Scale(_scale, hover) : _scale));
	}

	private void OnHover(bool isOver)
	{
		_hovered = isOver;
		Apply(isOver ? Vector3.Scale(_scale, hover) : _scale);
	}

	/// <summary>
	/// Events that come before Start are dropped here; NGUI's version calls Start on the first such
	/// event instead.
	/// </summary>
	private void Apply(Vector3 scale)
	{
		if (!enabled || !_ready)
		{
			return;
		}
		TweenScale tween = UITweener.Begin<TweenScale>(tweenTarget.gameObject, duration);
		tween.from = tweenTarget.localScale;
		tween.to = scale;
		tween.FinishIfInstant();
	}
}
