/*
 * Holds a league table and a replay upload interval; GetLeague picks a league by elo, and each
 * LeagueInfo splits its elo range into equal subleagues for naming and for bounds.
 */
using System;
using UnityEngine;

[Serializable]
public class ServerOptions
{
    /// <summary>
    /// NonSerialized, so this toggle is never saved with the asset.
    /// </summary>
    [NonSerialized]
    public bool leaguesToggle;
    public LeagueInfo[] leagues = new LeagueInfo[0];
    /// <summary>
    /// Replay inputs are uploaded every this many input frames while an online match runs.
    /// </summary>
    public int uploadReplayInputsAfter = 60;
    
    /// <summary>
    /// Returns the first league whose inclusive minElo to maxElo range contains elo, so array order
    /// decides when ranges overlap; an elo outside every range returns null.
    /// </summary>
    public LeagueInfo GetLeague(int elo)
    {
        for (int i = 0, n = this.leagues.Length; i < n; i++)
        {
            LeagueInfo leagueInfo = this.leagues[i];
            if (leagueInfo.minElo <= elo && elo <= leagueInfo.maxElo)
            {
                return leagueInfo;
            }
        }

        return null;
    }
}

[Serializable]
public class LeagueInfo
{
    public int minElo;
    public int maxElo = 1000;
    public int subleagues = 1;
    public string name;
    public Texture2D icon;

    string GetSubleague(int elo)
    {
        if (this.subleagues < 2)
        {
            return null;
        }

        // spread is the 1-based position of elo inside the league. For example, with minElo 1000,
        // maxElo 1999 and 3 subleagues, the size is round(1000/3), which is 333; elo 1400 gives
        // spread 401, which passes 666 but not 333, so the result is ToRoman(2), and any spread
        // above 666 falls to ToRoman(3).
        int spread = elo - this.minElo + 1;
        int subleagueSize = Mathf.RoundToInt((this.maxElo - this.minElo + 1) / (float)this.subleagues);

        for (int i = 1; i < this.subleagues; i++)
        {
            if (spread <= i * subleagueSize)
            {
                return NordevexTools.ToRoman(i);
            }
        }

        return NordevexTools.ToRoman(this.subleagues);
    }

    public string GetSubleagueName(int elo)
    {
        string subLeague = GetSubleague(elo);
        // The localization key is "LEAGUE_" followed by the upper-cased name, with a space and the
        // subleague appended only when there is one.
        return Localization.Get("LEAGUE_" + this.name.ToUpper(), true) + (string.IsNullOrEmpty(subLeague) ? string.Empty : " " + subLeague);
    }

    public void GetSubleagueMinMaxElo(int currentElo, ref int minElo, ref int maxElo)
    {
        if (this.subleagues < 2)
        {
            minElo = this.minElo;
            maxElo = this.maxElo;

            return;
        }

        // In this branch the bounds are 1-based offsets from the league's minElo: in the example
        // above, elo 1400 yields 334 and 666, and the last subleague ends at the league width,
        // 1000.
        int spread = currentElo - this.minElo + 1;
        int subleagueSize = Mathf.RoundToInt((this.maxElo - this.minElo + 1) / (float)this.subleagues);
        minElo = 1;

        for (int i = 1; i < this.subleagues; i++)
        {
            maxElo = i * subleagueSize;
            if (spread <= maxElo)
            {
                return;
            }
            minElo = maxElo + 1;
        }
        maxElo = (this.maxElo - this.minElo + 1);
    }
}
