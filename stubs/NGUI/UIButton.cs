// Stand-in for NGUI's UIButton: calls onClick when clicked; keeps its normal colour and the object it tints.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>The object whose widget takes the button's colour; this object when not set.</summary>
	public GameObject tweenTarget;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	private Color _defaultColor = Color.white;
	private bool _hasDefaultColor;

	/// <summary>The normal colour; at first, the colour of the target's widget.</summary>
	public Color defaultColor
	{
		get
		{
			if (!_hasDefaultColor)
			{
				GameObject target = tweenTarget != null ? tweenTarget : gameObject;
				UIWidget widget = target.GetComponent<UIWidget>();
				if (widget != null)
				{
					_defaultColor = widget.color;
				}
				_hasDefaultColor = true;
			}
			return _defaultColor;
		}
		set
		{
			_defaultColor = value;
			_hasDefaultColor = true;
		}
	}

	private void Awake()
	{
		if (tweenTarget == null)
		{
			tweenTarget = gameObject;
		}
	}

	private void OnClick()
	{
		if (enabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}
