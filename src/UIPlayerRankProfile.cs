/*
 * Shows a player's rating as a number, league icon and subleague name, plus a progress bar for how
 * far the rating sits within its subleague, or hides those parts when the server update fails.
 * Both bar kinds are optional, as is the tier label.
 */
using UnityEngine;

public class UIPlayerRankProfile : MonoBehaviour {

    public UILabel labelPointsCount;
    public UILabel labelTierName;
    public UITexture textureTier;
    public UIProgressBar progressTier;
    public ProgressBarHorseshoe progressBarHorseShoe;

    public void UpdateUI(int elo) {
        LeagueInfo leagueInfo = EntryPoint.GLOBAL_CONFIG.serverOptions.GetLeague(elo);
        if(progressTier != null) {
            int minElo = 0;
            int maxElo = 0;
            // The subleague bounds are relative to the league's own minElo, so it is added back.
            // For example, a league at 1000 with bounds 200–400 and an elo of 1300 gives
            // (1300-1200)/(1400-1200) = 0.5.
            leagueInfo.GetSubleagueMinMaxElo(elo, ref minElo, ref maxElo);
            minElo += leagueInfo.minElo;
            maxElo += leagueInfo.minElo;
            progressTier.value = (float)(elo - minElo) / (float)(maxElo - minElo);
        }

        if (progressBarHorseShoe) {
            int minElo = 0;
            int maxElo = 0;
            leagueInfo.GetSubleagueMinMaxElo(elo, ref minElo, ref maxElo);
            minElo += leagueInfo.minElo;
            maxElo += leagueInfo.minElo;
            progressBarHorseShoe.FillPercent = (float)(elo - minElo) / (float)(maxElo - minElo);
        }

        // The rating is appended after the fixed "{E} " prefix as it stands.
        labelPointsCount.text = "{E} " + elo;
        textureTier.mainTexture = leagueInfo.icon;
        if(labelTierName != null)
            labelTierName.text = leagueInfo.GetSubleagueName(elo);
    }

    /// <summary>
    /// Hides the points, tier name, bar and icon instead of showing stale values. The horseshoe bar
    /// is left as it is.
    /// </summary>
    public void ErrorUpdatingFromServer() {
        labelPointsCount.gameObject.SetActive(false);
        if (labelTierName != null)
            labelTierName.gameObject.SetActive(false);
        if (progressTier) {
            progressTier.gameObject.SetActive(false);
        }
        textureTier.gameObject.SetActive(false);
    }

   
}
