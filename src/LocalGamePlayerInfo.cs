using System;

/// <summary>
/// A human player of a finished match: the character played, its mastery level against the other
/// players' average, and the match statistics.
/// </summary>
[Serializable]
public class LocalGamePlayerInfo
{
	public string playerId;
	public string charId;
	public int mastery;
	public float othersAvgMastery;
	public PlayerStats stats;
}
