/*
 * WaveDashLand feeds horizontal input into the move blend parameter at start, multiplied by the
 * facing sign so positive means forward.
 */
using UnityEngine;

public class WaveDash : SimpleCustomMoveLogic
{
    
}
public class WaveDashLand : WaveDash
{
    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        float horizontalInput = _character.Controller.CurrentHorizontalInput;
        horizontalInput *= _character.DirectionSign;
        _character.MecanimHelper.SetMoveBlendParam(horizontalInput, false);
    }
}
