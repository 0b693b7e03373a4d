/*
 * Serializable description of one input that can trigger a move: its button sequence, press,
 * release and button-down flags, and a frame offset. MoveInfo keeps an array of these, and
 * GetExecutionString reads the first entry.
 */
using System;

[Serializable]
public class MoveInput
{
    public bool onReleaseExecution;
    public bool onButtonDownExecution;
    public bool onPressExecution = true;

    public bool useBidirectionalAxes;

    public bool smashInput;
    public bool dashInput;

    public int pressFrameOffset;

    public InputButton[] buttonExecution = new InputButton[0];

    [NonSerialized]
    public bool debugToggleShow = true;

    public MoveInput(bool debugShow)
    {
        this.debugToggleShow = debugShow;
    }
    /// <summary>
    /// Leaves debugToggleShow at its initializer value, true.
    /// </summary>
    public MoveInput()
    {

    }

}
