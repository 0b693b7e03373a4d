/// <summary>
/// Horizontal motion states, with Still as the middle value 1.
/// </summary>
public enum AIHorizontalMovement
{
    MovingRight,
    Still,
    MovingLeft
}
