public enum PS4CheckUGCRestrictionsResponse
{
	UGCEnabled,
	NetworkError,
	NewPatchAvailable,
	UserNotSignedIn,
	UserNotSignedUp
}
