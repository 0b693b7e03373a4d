public enum PS4AvailabilityCheckResponse
{
	AgeOk,
	NetworkError,
	NewPatchAvailable,
	UserNotSignedIn,
	UserNotSignedUp
}
