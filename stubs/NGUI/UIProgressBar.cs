// Stand-in for NGUI's UIProgressBar: a 0..1 value that fills its foreground, places its thumb and tells onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private float _value = 1f;

	public float value
	{
		get { return _value; }
		set { Set(value, true); }
	}

	public void Set(float value, bool notify = true)
	{
		float v = Mathf.Clamp01(value);
		if (_value == v)
		{
			return;
		}
		_value = v;
		ForceUpdate();
		if (notify)
		{
			EventDelegate.Execute(onChange);
		}
	}

	/// <summary>Fills the foreground sprite to the value and puts the thumb at that point between the bar's ends.</summary>
	public virtual void ForceUpdate()
	{
		UIBasicSprite fill = foregroundWidget as UIBasicSprite;
		if (fill != null)
		{
			fill.fillAmount = _value;
		}
		UIWidget along = backgroundWidget != null ? backgroundWidget : foregroundWidget;
		if (thumb != null && along != null)
		{
			Vector3[] corners = along.worldCorners;
			Vector3 left = Vector3.Lerp(corners[0], corners[1], 0.5f);
			Vector3 right = Vector3.Lerp(corners[2], corners[3], 0.5f);
			thumb.position = Vector3.Lerp(left, right, _value);
		}
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}
}
