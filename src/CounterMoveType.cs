/*
 * Sets whether a counter matches by move filter or one specific move.
 */
using UnityEngine;

public enum CounterMoveType
{
	MoveFilter,
	SpecificMove}

;
