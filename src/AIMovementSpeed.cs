/// <summary>
/// Speed grades from VerySlow to VeryFast, with Any as zero.
/// </summary>
public enum AIMovementSpeed
{
    Any = 0,
    VerySlow,
    Slow,
    Normal,
    Fast,
    VeryFast
}
