/// <summary>
/// Kinds of condition an AI can test, such as movement, health, distance, stun, rage and custom
/// targets, numbered 0 to 20 in order.
/// </summary>
public enum AIConditionType
{
    Idle,
    HorizontalMovement,
    VerticalMovement,
    HealthStatus,
    NotSafe,
    Distance,
    Attacking,
    Stunned,
    Down,
    Rage,
    JumpCount,
    RelativeOrientation,
    StageOrientation,
    StunTime,
    RecoveryPerformed,
    ComboBreakerPossible,
    PathCompleted,
    AirDashPerformed,
    UnderMainPlatform,
    Frozen,
    CustomTargetValid
}
