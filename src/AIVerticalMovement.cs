/// <summary>
/// Vertical motion states, with Still as the middle value 1.
/// </summary>
public enum AIVerticalMovement
{
    GoingUp,
    Still,
    GoingDown
}
