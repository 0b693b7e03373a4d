/// <summary>
/// Two-value flag enum in which TRUE is 0 and FALSE is 1.
/// </summary>
public enum AIBoolean
{
    TRUE,
    FALSE
}
