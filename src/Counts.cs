/// <summary>
/// Names the counts zero to six, and each name equals its value.
/// </summary>
public enum Counts
{
	zero,
	one,
	two,
	three,
	four,
	five,
	six
}
