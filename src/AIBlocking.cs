/// <summary>
/// Three blocking heights an AI can use: air, high and low.
/// </summary>
public enum AIBlocking
{
    Air,
    High,
    Low
}
