/// <summary>
/// Nine difficulty levels whose values run 0 to 8, one below each name.
/// </summary>
public enum AIDifficultyLevel
{
    One_1,
    Two_2,
    Three_3,
    Four_4,
    Five_5,
    Six_6,
    Seven_7,
    Eight_8,
    Nine_9
}
