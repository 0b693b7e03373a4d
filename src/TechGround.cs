/// <summary>
/// Always allows entry. On start it unfreezes the character, releases any stun, and resets jump
/// variables and forces, then starts idle if grounded or the falling state if airborne.
/// </summary>
public class TechGround : SimpleCustomMoveLogic
{
    public override bool CustomEntryCondition(MoveInfo move)
    {
        return true;
    }

    public override void OnMoveStart(CurrentMoveInfo currentMove)
    {
        GameplayController.Instance.UnfreezeCharacter(_character);

        if (_character.BehaviourState.IsStunned)
        {
            _character.Controller.ReleaseStun();
        }

        _character.BehaviourState.ResetJumpVariables();
        _character.ResetForces(true, true);

        if (_character.Movement.State.IsGrounded)
        {
            _character.MovesHelper.Idle_Start();
        }
        else
        {
            _character.MovesHelper.JumpFall_Start();
        }
    }
}
