/*
 * Gates and counts special moves used in the air, keeping one count for primary moves and one for
 * secondary moves on the character's movement state. CustomEntryCondition reads the move's count
 * limit, comparison mode and secondary flag, then compares the matching count against the limit.
 * OnMoveStart raises that count only when the move's conditional flag is set, so later entries see
 * the higher count. OnMoveEnd records the landing time when the move ends on the ground.
 */
using System;

public class SpecialAirMove : SimpleCustomMoveLogic
{
    private int moveCountPermitted;
    private bool moveOkIfCountSmaller;
    protected bool secondaryMove;
    protected bool isConditionalMove;

    public static CustomMoveParameterDefinition[] GetEditorParameters()
    {
        // The order of this array fixes the parameter indices read below: 0 is conditional, 1 is
        // the count, 2 is the comparison mode and 3 is secondary.
        return new CustomMoveParameterDefinition[] { new CustomMoveParameterDefinition { name = "Condition Move ", type = CustomMoveParameterType.Boolean }
            , new CustomMoveParameterDefinition { name = "Moves Count ", type = CustomMoveParameterType.Int }
            , new CustomMoveParameterDefinition { name = "Available If Count <= ", type = CustomMoveParameterType.Boolean }
        , new CustomMoveParameterDefinition { name = "Secondary Type Move ", type = CustomMoveParameterType.Boolean }};
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        isConditionalMove = currentMove.Move.GetCustomParameterAsBool(0);
        secondaryMove = currentMove.Move.GetCustomParameterAsBool(3);

        if (isConditionalMove)
        {
            if (secondaryMove)
            {
                _character.Movement.AirSecondarySpecialMoveCount++;
            }
            else
            {
                _character.Movement.AirSpecialMoveCount++;
            }
        }
        base.OnMoveStart(currentMove);
    }

    public override void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove)
    {
        if(_character.Movement.State.IsGrounded)
        {
            _character.Movement.LastLandedAt = GameplayController.Instance.GameplayTime;
        }
        base.OnMoveEnd(oldMove, nextMove);
    }

    public override bool CustomEntryCondition(MoveInfo move)
    {
        moveCountPermitted = move.GetCustomParameterAsInt(1);
        moveOkIfCountSmaller = move.GetCustomParameterAsBool(2);
        secondaryMove = move.GetCustomParameterAsBool(3);

        if (secondaryMove)
        {
            // Mode true allows the move while the count is strictly below the limit, and false
            // allows it only once the count reaches the limit. With a limit of 2, counts 0 and 1
            // pass in the first mode, and 2 or more pass in the second.
            return moveOkIfCountSmaller ? _character.Movement.AirSecondarySpecialMoveCount < moveCountPermitted :
                _character.Movement.AirSecondarySpecialMoveCount >= moveCountPermitted;
        }
        else
        {
            return moveOkIfCountSmaller ? _character.Movement.AirSpecialMoveCount < moveCountPermitted :
                _character.Movement.AirSpecialMoveCount >= moveCountPermitted;
        }
    }
}
