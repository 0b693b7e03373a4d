/*
 * Sets whether damage counts as a percentage or as points.
 */
using UnityEngine;

public enum DamageType
{
	Percentage,
	Points
}
