// Stand-in for NGUI's UIToggle: an on/off value that a click flips and that tells onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private bool _value;

	public bool value
	{
		get { return _value; }
		set
		{
			if (_value != value)
			{
				_value = value;
				EventDelegate.Execute(onChange);
			}
		}
	}

	private void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}
}
