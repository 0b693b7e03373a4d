/// <summary>
/// Modes for passing data forward; the values are explicit, and 1 and 4 go unused.
/// </summary>
public enum ForwardDataMode
{
	None = 0,
	ChargeMoveData = 2,
	ParticleData = 3,
	GrabData = 5,
	ContinueWithCurrentFrameAndCharge = 6
}
