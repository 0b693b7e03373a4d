/*
 * Kinds of hit confirmation: a plain hit, a grab check or a grab hit.
 */
using UnityEngine;

public enum HitConfirmType
{
	Hit,
	GrabCheck,
	GrabHit
}
