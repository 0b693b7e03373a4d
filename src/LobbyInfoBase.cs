/*
 * Plain data for one listed lobby session. Full is true once currentJoinedPlayers reaches or
 * exceeds totalPlayersWhoCanJoin, which defaults to 4.
 */
using UnityEngine;

public class LobbyInfoBase
{
    public uint sessionID;
    public uint sessionIndex;
    public string displayTitlePlayerHost;
    public int currentJoinedPlayers;
    public int totalPlayersWhoCanJoin = 4;
	public bool hidden;

	internal string DisplayTitleName()
	{
		return displayTitlePlayerHost;
	}

	public bool Full
    {
        get
        {
            if(currentJoinedPlayers < totalPlayersWhoCanJoin)
            {   
				return false;
			}
            
			return true;
        }        
    }
}
