/// <summary>
/// Input categories with explicit values 1 and 2; no member is zero.
/// </summary>
public enum NordevexInputCategory
{
    Character = 1,
    Menu = 2
}
