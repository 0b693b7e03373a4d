/*
 * Holds one input reading, a button state or an axis value quantized to 1/125 steps that fit a
 * signed byte; a nonzero axis also counts as pressed.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public struct InputEvents
{
	public InputType inputType;
	/// <summary>
	/// Marshals the bool as one byte.
	/// </summary>
	[MarshalAs(UnmanagedType.I1)]
	public bool button;
	public float axis;

	public InputEvents(bool button)
	{
		inputType = InputType.Button;
		this.button = button;
		axis = 0.0f;
	}
	
	public InputEvents(InputType type, float axisValue)
	{
		inputType = type;
		button = false;
		axis = 0;
		// Example: 0.4 rounds to 50 steps, then 50 * 0.008 gives 0.4 again.
		axis = TrimAxis(axisValue) * 0.008f;
		button = axis != 0;
	}
	
	public void Reset()
	{
		axis = 0;
		button = false;
	}
	
	public void Update(bool button)
	{
		Update(InputType.Button, 0.0f, button);
	}
	
	public void Update(InputType type, float axis)
	{
		Update(type, axis, false);
	}
	
	public void Update(InputType type, float axis, bool button)
	{
		inputType = type;
		this.axis = TrimAxis(axis) * 0.008f;
		this.button = button || axis != 0;
	}
	
	public bool HasValue()
	{
		return (inputType == InputType.Button && button) || axis != 0;
	}
	
	sbyte TrimAxis(float axisValue)
	{
		const int numbeOfDigits = 125;
		int roundresult = Mathf.RoundToInt(axisValue * numbeOfDigits);
		return (sbyte)roundresult;
	}
	
	public sbyte GetAxisAsSByte()
	{
		// The stored axis already lies on a step, so this returns its step count.
		return TrimAxis(axis);
	}
	
	public override string ToString()
	{
		if (inputType == InputType.Button)
		{
			return button.ToString();
		}
		else
		{
			return axis.ToString();
		}
	}
};
