/*
 * Execution conditions for a move. MoveInfo.GetExecutionString turns inAir and sprinting into
 * text, and reports sprinting only when grounded and not DontCare.
 */
using System;

[Serializable]
public class PossibleMoveStates
{
    public bool inAir;
    public bool alsoInJumpStart;
    public bool canLedgeGrab = true;
    public ThreeStateBool sprinting = ThreeStateBool.DontCare;
}
