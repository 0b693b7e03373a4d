public enum SecretMoveType
{
	None = 0,
	GroundUp,
	GroundForward,
	GroundDown,
	Sprint,
	AirUp,
	AirForward,
	AirBack,
	AirDown
}
