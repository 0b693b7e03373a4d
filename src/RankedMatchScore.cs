using System;

/// <summary>
/// A player's rating after a ranked match, as the server reports it: finalElo includes the
/// bonusElo won (or lost) in the match.
/// </summary>
[Serializable]
public class RankedMatchScore
{
	public int finalElo;
	public int bonusElo;
}
