/// <summary>
/// Direction of a jump: forward, back or straight; Forward is 0.
/// </summary>
public enum JumpDirection
{
	Forward,
	Back,
	Straight
}
