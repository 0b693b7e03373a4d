/// <summary>
/// Automatic movement modes: follow player, walk, run or return to spot.
/// </summary>
public enum AutoMove
{
    FollowPlayer,
    Walk,
    Run,
    ReturnToSpot
}
