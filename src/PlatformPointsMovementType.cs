public enum PlatformPointsMovementType
{
	Loop,
	PingPong
}
