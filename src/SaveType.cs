public enum SaveType
{
	PlayerProgress,
	FilePrefs,
	Replay
}
