using System;
using System.Collections.Generic;

/// <summary>
/// A finished match as sent to the server for the rewards of its human players.
/// </summary>
[Serializable]
public class LocalGameInfo
{
	public List<LocalGamePlayerInfo> players;
	public int totalPlayers;
	public float cpuAvgLevel;
	public bool isOnline;
	public int secondsPlayed;
}
