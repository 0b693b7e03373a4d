/// <summary>
/// Damage grades from VeryWeak to VeryStrong, with Any as zero.
/// </summary>
public enum AIDamage
{
    Any = 0,
    VeryWeak,
    Weak,
    Medium,
    Strong,
    VeryStrong
}
