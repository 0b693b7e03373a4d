/*
 * Test harness for the animated rank display, run from the context menu. It shows loading, sets
 * the old rating, then after waitSeconds starts the display's update coroutine with currentELO and
 * bonusELO.
 */
using UnityEngine;

public class PH_Test_Player_Rank : MonoBehaviour
{
    /// TEST SCRIPT FOR THE PLAYER RANK
    /// LIVE SIMULATION
    public UIPlayerRankProfileAnimated uiPlayerRankProfileAnimated;
    public int currentELO = 980;
    public int bonusELO = 64;
    public float waitSeconds = 2;
    [ContextMenu("Re-simulate")]
    void Simulate()
    {
        uiPlayerRankProfileAnimated.ShowLoadingProgress(true);
        uiPlayerRankProfileAnimated.UpdateWithOldRating(currentELO);
        // Invoke takes the method name as a string, so nameof keeps it in step if UpdateELO is
        // renamed.
        Invoke(nameof(UpdateELO), waitSeconds);
    }
    void UpdateELO()
    {
        StartCoroutine(uiPlayerRankProfileAnimated.UpdateRatingUICR(currentELO, bonusELO));
    }
}
