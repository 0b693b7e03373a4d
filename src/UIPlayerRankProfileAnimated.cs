/*
 * Animates a player's ranked rating from its old to its new value, moving a progress bar through
 * the sub-league and updating the league icon and tier name. UpdateWithOldRating primes the
 * display silently. UpdateRatingUICR then lerps the rating over progressFillTime and redraws each
 * frame through UpdateAnimatedUI, which plays animations and sounds when the league or sub-league
 * changes. ShowFinalUIState snaps to the final rating, and ErrorUpdatingFromServer shows the
 * stored rating with an error text.
 */
using UnityEngine;
using System.Collections;

public class UIPlayerRankProfileAnimated : MonoBehaviour
{
    //Labels
    public UILabel labelPointsCountAnimated;
    public UILabel labelPointsCount;
    public UILabel labelPointsChange;
    public UILabel labelTierName;
    public UILabel labelWaitingForData;

    public GameObject iconLoading;

    public UITexture textureTier;
    public UIWidget thisUIWidget;

    public AudioClip soundNewTier;
    public AudioClip soundNewTierLower;
    public AudioClip soundProgressFill;

    public float progressFillTime = 2f;
    public Animation animLabelTierName;
    public Animation animTextureTier;

    public UITexture progressBarAnimated;
    /// <summary>
    /// Fill range of the bar texture; a sub-league progress from 0 to 1 maps into it.
    /// </summary>
    public float progressBarUIMinFill;
    public float progressBarUIMaxFill = 1f;

    bool progressionAnimationSkipped = false;

    int startingELO = 0;
    int finalELO = 0;
    int changeInELO = 0;

    /// <summary>
    /// League and sub-league of the last redraw, compared to detect a change. The sub-league starts
    /// null, so the first redraw plays no sub-league effect.
    /// </summary>
    string previousSubLeague = null;
    LeagueInfo previousLeague = null;

    public void ShowFinalUIState()
    {
        UpdateAnimatedUI(finalELO, false);
    }

    public void ShowLoadingProgress(bool value)
    {
        labelPointsCount.gameObject.SetActive(!value);
        labelPointsChange.gameObject.SetActive(!value);
        labelPointsCountAnimated.gameObject.SetActive(!value);
        labelWaitingForData.gameObject.SetActive(value);
        iconLoading.SetActive(value);
    }

    void UpdateProgressBar(float percent)
    {
        // For example, min 0.1, max 1 and 25% progress give 0.1 + 0.25 × 0.9 = 0.325.
        progressBarAnimated.fillAmount = progressBarUIMinFill + (percent * (progressBarUIMaxFill - progressBarUIMinFill));
    }

    void UpdateAnimatedUI(int rating, bool silent = false)
    {
        int min = 0;
        int max = 0;

        LeagueInfo leagueToShow = EntryPoint.GLOBAL_CONFIG.serverOptions.GetLeague(rating);
        // Sub-league bounds are returned relative to the league minimum, hence the offsets below.
        leagueToShow.GetSubleagueMinMaxElo(rating, ref min, ref max);
        min = min + leagueToShow.minElo;
        max = max + leagueToShow.minElo;
        string subleagueName = leagueToShow.GetSubleagueName(rating);

        //Sub league animation if we change elo of sub league
        if (!string.IsNullOrEmpty(previousSubLeague) && previousSubLeague != subleagueName && !silent)
        {
            animLabelTierName.Play();
            // A negative rating change selects the lower-tier sound.
            if (changeInELO < 0)
            {
                Singleton<AudioManager>.Instance.PlaySound(soundNewTierLower, null);
            }
            else
            {
                Singleton<AudioManager>.Instance.PlaySound(soundNewTier, null);
            }
        }
        previousSubLeague = subleagueName;

        //Tier animation                 
        if (previousLeague != leagueToShow && !silent)
        {
            animTextureTier.Play(); 
        }
        previousLeague = leagueToShow;
                
        // For example, a league minimum of 1000, sub-league bounds 0 to 200 and a rating of 1050
        // give min 1000, max 1200 and progress 0.25.
        float progressSubLeague = (float)(rating - min) / (float)(max - min);
        UpdateProgressBar(progressSubLeague);
        UpdateELOPointsCount(rating);

        textureTier.mainTexture = leagueToShow.icon;
        labelTierName.text = subleagueName;
    }

    public void UpdateELOPointsCount(int number)
    {
        labelPointsCountAnimated.text = "{E}" + number;
    }

    public void UpdateWithOldRating(int oldRating)
    {
        UpdateAnimatedUI(oldRating, silent:true);
    }

    public IEnumerator UpdateRatingUICR(int currentELO, int bonusELO)
    {
        ShowLoadingProgress(false);

        Singleton<AudioManager>.Instance.PlaySound(soundProgressFill, null);

        startingELO = currentELO;
        changeInELO = bonusELO;
        finalELO = currentELO + bonusELO;

        // A change of zero is also shown in red.
        if (bonusELO > 0)
        {
            labelPointsChange.color = Color.green;
        }
        else
        {
            labelPointsChange.color = Color.red;
        }

        labelPointsChange.text = "(" + bonusELO + ")";            
        labelPointsCount.text = startingELO + " > " + finalELO;

        float timer = progressFillTime;
        int animatedRating = currentELO;

        while (timer > 0f && !progressionAnimationSkipped)
        {
            timer -= Time.unscaledDeltaTime;
            yield return null;
            // For example, rating 1000, bonus 40 and a fill time of 2 s: after 0.5 s the timer is
            // 1.5, the fraction 0.25 and the shown rating 1010. The int cast truncates.
            animatedRating = (int)Mathf.Lerp(currentELO, finalELO, 1 - (timer / progressFillTime));
            UpdateAnimatedUI(animatedRating);
        }

        // Draws the exact final rating, since the last frame's lerp may stop short of it.
        ShowFinalUIState();
    }

    public void ErrorUpdatingFromServer(int playerIndex)
    {
        labelPointsCount.gameObject.SetActive(false);
        labelPointsChange.gameObject.SetActive(false);
        labelPointsCountAnimated.gameObject.SetActive(true);
        labelWaitingForData.gameObject.SetActive(true);
        iconLoading.SetActive(false);

        PlayerSetup player = Singleton<MenuSelections>.Instance.GetPlayerSetup(playerIndex);
        // Shows the rating held in the player's stored online stats.
        UpdateELOPointsCount(player.PlayerProgress.OnlineStats.Ranked.elo);
        labelWaitingForData.color = UnityEngine.Color.red;
        labelWaitingForData.text = Localization.Get("ERROR_UPDATING_SCORE", true);
    }
}
