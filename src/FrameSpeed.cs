/*
 * Five speed grades from VerySlow to VeryFast, with Any first as 0.
 */
using UnityEngine;

public enum FrameSpeed
{
	Any,
	VerySlow,
	Slow,
	Normal,
	Fast,
	VeryFast
}
