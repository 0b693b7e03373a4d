/*
 * Animates an XP or mastery gain on two horseshoe bars with a points label and a level label.
 * UpdateUILevel starts UpdateUICR, which moves a point count from the current value to current
 * plus bonus over progressFillTime unscaled seconds. Each frame it redraws through
 * UpdateAnimatedUI, which also detects level-ups. SetTempProgress instead draws a static preview,
 * with the secondary bar covering the gained points and the main bar the starting points. The
 * coroutine sets finalPoints and previousLevel, and ShowFinalUIState and UpdateAnimatedUI then
 * read them, so ShowFinalUIState draws 0 points until UpdateUILevel has run.
 */
using System.Collections;
using BeldeTec.Core;
using UnityEngine;

public class ProgressBarAnimated : MonoBehaviour
{
    public UILabel labelPointsCountAnimated;
    public AudioClip soundFilledWholeBar;
    public AudioClip soundProgressFill;
    public Animation animLevelCount;
    public UILabel labelLevelCount;
    public ProgressBarHorseshoe progressBarMain;
    public ProgressBarHorseshoe progressBarSecondary;
    public float progressFillTime = 2f;
    public GameObject iconLoading;
    public UILabel labelWaitingForData;

    /// <summary>
    /// Only SkipAnimation sets this, and nothing here clears it, so once set it also cuts short
    /// every later run of UpdateUICR.
    /// </summary>
    bool progressionAnimationSkipped;
    /// <summary>
    /// Target total of the last UpdateUICR run, which is current plus bonus.
    /// </summary>
    int finalPoints;
    /// <summary>
    /// Level drawn by the previous UpdateAnimatedUI call, compared against each new bracket to
    /// detect a level-up.
    /// </summary>
    int previousLevel;

    void Awake()
    {
        progressBarSecondary.FillPercent = 0f;
        progressBarMain.FillPercent = 0f;
    }

    public void SkipAnimation()
    {
        progressionAnimationSkipped = true;
    }

    public void ShowFinalUIState(CharacterID charID)
    {
        UpdateAnimatedUI(finalPoints, charID);
    }

    /// <summary>
    /// True hides the points and level displays and shows the waiting label and loading icon. False
    /// reverses this. Only animLevelCount is required; the other three objects are null-checked.
    /// </summary>
    public void ShowLoadingProgress(bool value)
    {
        if (labelPointsCountAnimated)
        {
            labelPointsCountAnimated.gameObject.SetActive(!value);
        }
        animLevelCount.gameObject.SetActive(!value);

        if (labelWaitingForData)
        {
            labelWaitingForData.gameObject.SetActive(value);
        }
        if (iconLoading)
        {
            iconLoading.SetActive(value);
        }
    }

    public void SetTempProgress(int currentXPPoints, int bonusPoints)
    {
        Formulas.XPrequiredBrackets xpBracket = Formulas.MasteryLevelByXP(currentXPPoints);
        // The bracket comes from the current points only, so the bonus can push this past the
        // ceiling. For example, with floor 100, ceil 300, current 150 and bonus 50, the secondary
        // bar gets 100/200 = 0.5 and the main bar 50/200 = 0.25.
        int progress = (currentXPPoints + bonusPoints - xpBracket._levelFloor);
        progressBarSecondary.FillPercent = (float)progress / (float)(xpBracket._levelCeil - xpBracket._levelFloor);
        int progress2 = (currentXPPoints - xpBracket._levelFloor);
        progressBarMain.FillPercent = (float)progress2 / (float)(xpBracket._levelCeil - xpBracket._levelFloor);
        if (labelPointsCountAnimated)
        {
            // The preview shows 0 gained points until the animation starts.
            labelPointsCountAnimated.text = 0.ToString();
        }
        labelLevelCount.text = xpBracket._levelNumber.ToString();
    }

    public void UpdateUILevel(int currentPoints, int bonusPoints, CharacterID charID)
    {
        StartCoroutine(UpdateUICR(currentPoints, bonusPoints, charID));
    }

    private void UpdateAnimatedUI(int points, CharacterID charID)
    {
        Formulas.XPrequiredBrackets xpBracket = Formulas.MasteryLevelByXP(points);
        int progress = (points - xpBracket._levelFloor);
        float percent = (float)progress / (float)(xpBracket._levelCeil - xpBracket._levelFloor);
        progressBarMain.FillPercent = percent;
        // A change of bracket since the last draw counts as a level-up. It plays the level
        // animation, empties the secondary bar, plays the full-bar sound and checks the mastery
        // title achievement.
        if (previousLevel != xpBracket._levelNumber)
        {
            animLevelCount.Play();
            progressBarSecondary.FillPercent = 0f;
            Singleton<AudioManager>.Instance.PlaySound(soundFilledWholeBar);
            // The key is the character ID's string form followed directly by the level number.
            AchievementsManager.CheckForMasteryTitleAchievement(charID + "" + xpBracket._levelNumber);
        }
        previousLevel = xpBracket._levelNumber;
        if (labelPointsCountAnimated)
        {
            labelPointsCountAnimated.text = points.ToString("N0");
        }
        labelLevelCount.text = xpBracket._levelNumber.ToString();
    }

    IEnumerator UpdateUICR(int currentPoints, int bonusPoints, CharacterID charID)
    {
        ShowLoadingProgress(false);
        Singleton<AudioManager>.Instance.PlaySound(soundProgressFill);
        Formulas.XPrequiredBrackets xpBracket = Formulas.MasteryLevelByXP(currentPoints);
        // Seeding from the starting points stops the first frame from being counted as a level-up.
        previousLevel = xpBracket._levelNumber;
        finalPoints = currentPoints + bonusPoints;
        float t = progressFillTime;
        int animatedRating = currentPoints;
        while (t > 0f && !progressionAnimationSkipped)
        {
            // Unscaled time keeps the fill running when Time.timeScale is reduced or zero.
            t -= Time.unscaledDeltaTime;
            yield return null;
            // The fraction goes from 0 to 1 as t runs down. For example, with a fill time of 2 and
            // 0.5 left, the fraction is 0.75, so 1000 to 1400 gives 1300. Mathf.Lerp clamps when t
            // drops below zero, and the int cast truncates.
            animatedRating = (int)Mathf.Lerp(currentPoints, finalPoints, 1f - t / progressFillTime);
            UpdateAnimatedUI(animatedRating, charID);
        }
        // Draws the exact total, because truncation or a skip can leave the loop short of
        // finalPoints.
        ShowFinalUIState(charID);
    }

    /// <summary>
    /// Replaces the loading state with a red localized "not scored" message. Only
    /// labelPointsCountAnimated is null-checked here.
    /// </summary>
    internal void ErrorUpdatingFromServer()
    {
        if (labelPointsCountAnimated)
        {
            labelPointsCountAnimated.gameObject.SetActive(true);
        }
        labelWaitingForData.gameObject.SetActive(true);
        iconLoading.SetActive(false);
        labelWaitingForData.color = Color.red;
        labelWaitingForData.text = Localization.Get("MATCH_WAS_NOT_SCORED");
    }
}
