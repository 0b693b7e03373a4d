/*
 * Distance bands as single-bit flags: Any is 1, then 2 through 32.
 */
#pragma warning disable 1591



public enum CharacterDistance
{
    Any = 1,
    VeryClose = 1 << 1,
    Close = 1 << 2,
    Mid = 1 << 3,
    Far = 1 << 4,
    VeryFar = 1 << 5
}


#pragma warning restore 1591
