/*
 * Holds one frame's input events and a set of 2D positions.
 */
using UnityEngine;

public class FrameInputData
{
    //data
    public InputEvents[] inputs;
    public Vector2[] positions;
}
