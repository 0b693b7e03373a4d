public enum ReplaySortCriteria
{
	ByDate,
	ByAccuracy,
	ByStarred,
	ByLength,
	ByHitsPerMin,
	ByGameMode,
	ByStage,
	ByCharactersNumber
}
