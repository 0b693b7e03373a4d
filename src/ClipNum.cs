/// <summary>
/// Six clip slots, Clip1 through Clip6, backed by 0 to 5.
/// </summary>
public enum ClipNum
{
	Clip1,
	Clip2,
	Clip3,
	Clip4,
	Clip5,
	Clip6
}
