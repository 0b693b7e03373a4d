// Stand-in for NGUI's UITweener: moves a value from 'from' to 'to' over the duration, on the engine's frames.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;
	/// <summary>Runs on real time (Time.unscaledDeltaTime) when set, else on game time.</summary>
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	/// <summary>Called when a Once tween reaches its end.</summary>
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private float _factor;
	private bool _forward = true;
	private float _delayLeft;

	protected virtual void Start()
	{
		_delayLeft = delay;
	}

	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (_delayLeft > 0f)
		{
			_delayLeft -= delta;
			if (_delayLeft > 0f)
			{
				return;
			}
			delta = -_delayLeft;
			_delayLeft = 0f;
		}
		float step = duration > 0f ? delta / duration : 1f;
		_factor += _forward ? step : -step;

		if (style == Style.Loop)
		{
			if (_factor > 1f)
			{
				_factor -= Mathf.Floor(_factor);
			}
			else if (_factor < 0f)
			{
				_factor += Mathf.Ceil(-_factor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (_factor > 1f)
			{
				_factor = 1f - (_factor - 1f);
				_forward = false;
			}
			else if (_factor < 0f)
			{
				_factor = -_factor;
				_forward = true;
			}
		}

		if (style == Style.Once && (_forward ? _factor >= 1f : _factor <= 0f))
		{
			_factor = Mathf.Clamp01(_factor);
			Sample(_factor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			Sample(_factor, false);
		}
	}

	/// <summary>Sets the tweened value to the given point of the way.</summary>
	private void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>Plays on from where the tween is towards 'to'.</summary>
	public void PlayForward()
	{
		_forward = true;
		enabled = true;
	}

	/// <summary>Goes back to the start of the current direction and waits the delay again.</summary>
	public void ResetToBeginning()
	{
		_factor = _forward ? 0f : 1f;
		_delayLeft = delay;
		Sample(_factor, false);
	}

	/// <summary>The tween of type T on the object (added if missing), set to play once from its current value.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.style = Style.Once;
		comp.duration = duration;
		comp.delay = 0f;
		comp._delayLeft = 0f;
		comp._factor = 0f;
		comp._forward = true;
		comp.enabled = true;
		return comp;
	}

	/// <summary>A zero-length tween ends at once, at its end value.</summary>
	internal void FinishIfInstant()
	{
		if (duration <= 0f)
		{
			_factor = 1f;
			Sample(1f, true);
			enabled = false;
		}
	}
}
