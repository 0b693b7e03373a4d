// Stand-in for NGUI's UIButtonOffset: moves its target while the button is hovered or pressed.
using UnityEngine;

public class UIButtonOffset : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = Vector3.zero;
	public Vector3 pressed = new Vector3(2f, -2f, 0f);
	public float duration = 0.2f;

	private Vector3 _position;
	private bool _ready;
	private bool _hovered;

	private void Start()
	{
		if (tweenTarget == null)
		{
			tweenTarget = transform;
		}
		_position = tweenTarget.localPosition;
		_ready = true;
	}

	private void OnDisable()
	{
		if (_ready && tweenTarget != null)
		{
			tweenTarget.localPosition = _position;
		}
	}

	private void OnPress(bool isPressed)
	{
		Apply(isPressed ? _position + pressed : (_hovered ? _position + hover : _position));
	}

	private void OnHover(bool isOver)
	{
		_hovered = isOver;
		Apply(isOver ? _position + hover : _position);
	}

	/// <summary>
	/// Events that come before Start are dropped here; NGUI's version calls Start on the first such
	/// event instead.
	/// </summary>
	private void Apply(Vector3 position)
	{
		if (!enabled || !_ready)
		{
			return;
		}
		TweenPosition.Begin(tweenTarget.gameObject, duration, position);
	}
}
