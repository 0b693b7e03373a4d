/// <summary>
/// Actions an AI can take in reply to a condition, numbered from zero with no gaps, covering
/// movement, jumps, moves, recovery, rage, evasion and DI.
/// </summary>
public enum AIReactionType
{
    Idle, //0
    MoveCloser,
    MoveFurther,
    JumpStraight,
    JumpForward,
    JumpBack,
    PlayMove,
    ChangeBehavior,
    Recover,
    WalkAround,
    GoToSafety, //10
    Evade,
    ComboBreak,
    EnterRage,
    Flip,
    Sprint,
    Idle_TestGoToSafety,
    AirDashTowardsTarget,
    GoToCustomPoint,
    Idle_OneFrame,
    PlaySpecificMove,
    DI
}
