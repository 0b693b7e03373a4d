/*
 * Keeps an in-memory map from stat id to int value for one user. SetValue inserts a new id or
 * overwrites an existing one. GetValue returns null for ids never set, so callers can tell unset
 * from zero.
 */
using System.Collections.Generic;

public class GameStatsCache
{
    public int userId;
    Dictionary<string, int> statValues;
    public GameStatsCache(int uId)
    {
        userId = uId;
        statValues = new Dictionary<string, int>();
    }

    public void SetValue(string statsId, int value)
    {
        if (statValues.ContainsKey(statsId))
        {
            statValues[statsId] = value;
        }
        else
        {
            statValues.Add(statsId, value);
        }
    }

    public int? GetValue(string statsId)
    {
        if (statValues.ContainsKey(statsId))
        {
            return statValues[statsId];
        }
        else
        {
            return null;
        }
    }

}
