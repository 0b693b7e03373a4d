/// <summary>
/// Nothing reads a member yet; kept for MovingPlatform's serialised field.
/// </summary>
public enum PlatformMovementType
{
}
