/*
 * Shows a character's post-battle XP and coin rewards. They are revealed one at a time by a timed
 * coroutine, or shown as a static summary when the rewards could not be fetched. InitRewards must
 * run before ShowRewards. It stores the statistics, resolves the character ID and works out the XP
 * held before the battle, which every mastery bar call uses as its base. FinishedAnimation is set
 * true when either path ends. SkipToShowFinalStats speeds up the rest of the reveal.
 */
using System.Collections;
using UnityEngine;

public class UIRewards : MonoBehaviour
{
    [Header("Character Mastery")]
    public UILabel labelCharacterMastery;
    public ProgressBarAnimated progressBarMastery;

    [Header("XP")]
    public GameObject xpParent;
    public UILabel labelXPPerformance, labelXPPlacement, labelXPTotal;
    public GameObject groupTotalXP;

    [Header("Coins")]
    public UIGrid gridCoins;
    public UILabel labelCoinsPerformance,
        labelCoinsPlacement,
        labelCoins1stWin,
        labelCoinsCPUdifficulty,
        labelCoinsTotal;
    public Animation animShowCoinsTotal;
    public AudioClip soundShowTotalCoins;

    [Header("Offline Server")]
    public GameObject offlineServerParent;

    PlayerStatistics statistics;
    CharacterID currentCharacterID;
    int startingCharacterXPPoints;
    /// <summary>
    /// Delay between reveal steps. InitRewards resets it to 0.3 because SkipToShowFinalStats sets
    /// it to zero.
    /// </summary>
    private float timePerStat = 0.3f;

    /// <summary>
    /// InitRewards clears this and either display path sets it at its end, so callers can poll it
    /// to know the reveal is done.
    /// </summary>
    public bool FinishedAnimation { get; private set; }

    public void InitRewards(PlayerProgressInfo progress, string characterID, string _characterName, PlayerStatistics statistics)
    {
        labelCharacterMastery.text = _characterName + "\n" + Localization.Get("MASTERY", true);

        HeroInfo hero = HeroInfo.GetHeroInfoByStringID(characterID);
        // If no hero matches the ID, currentCharacterID keeps whatever value it held before.
        if (hero)
        {
            currentCharacterID = hero.characterID;
        }

        this.statistics = statistics;
        // takes into account the fact that there are XP added after battle
        if (progress != null)
        {
            // The stored XP already includes this battle's bonuses, so they are subtracted. For
            // example, 1,200 stored with 50 performance and 30 placement gives a start of 1,120.
            // With null progress the previous start value is kept.
            startingCharacterXPPoints = StoreManager.Instance.GetCharacterXP(progress, characterID) - this.statistics.rewards.bonusXPperformance - this.statistics.rewards.bonusXPplacement;
        }

        FinishedAnimation = false;
        timePerStat = 0.3f;
    }

    public void ShowRewards()
    {
        gameObject.SetActive(value: true);
        // Relies on InitRewards having stored statistics, which would otherwise be null here.
        if (!statistics.failedToGetRewards)
        {
            StartCoroutine(UpdateUICR());
        }
        else
        {
            UpdateUIServerOffline();
        }
    }

    public void UpdateUIServerOffline()
    {
        // progress bar uses starting values so it doesn't show additions after battle
        progressBarMastery.SetTempProgress(startingCharacterXPPoints, 0);

        // The offline path still shows the XP total and moves the bar, but hides the XP detail
        // rows and the whole coin grid.
        ShowXPTotal(statistics.rewards.bonusXPperformance + statistics.rewards.bonusXPplacement);
        xpParent.SetActive(false);
        gridCoins.gameObject.SetActive(false);
        if (!GameplayController.DEBUG.hideOnlineFeatures)
        {
            offlineServerParent.SetActive(true);
        }

        FinishedAnimation = true;
    }

    private IEnumerator UpdateUICR()
    {
        //Hide panels
        labelXPPerformance.transform.parent.gameObject.SetActive(false);
        labelXPPlacement.transform.parent.gameObject.SetActive(false);
        groupTotalXP.SetActive(false);
        labelCoinsPerformance.transform.parent.gameObject.SetActive(false);
        labelCoinsPlacement.transform.parent.gameObject.SetActive(false);
        labelCoins1stWin.transform.parent.gameObject.SetActive(false);
        labelCoinsCPUdifficulty.transform.parent.gameObject.SetActive(false);
        labelCoinsTotal.transform.parent.gameObject.SetActive(false);

        // progress bar uses starting values so it doesn't show additions after battle
        progressBarMastery.SetTempProgress(startingCharacterXPPoints, 0);

        // timePerStat is read at each wait, so a skip part-way through shortens only the steps not
        // yet started.
        yield return new WaitForSeconds(timePerStat);
        ShowXPPerf(statistics.rewards.bonusXPperformance);
        yield return new WaitForSeconds(timePerStat);
        ShowXPPlacement(statistics.rewards.bonusXPplacement, statistics.rewards.bonusXPperformance);
        yield return new WaitForSeconds(timePerStat);
        ShowXPTotal(statistics.rewards.bonusXPperformance + statistics.rewards.bonusXPplacement);

        // Waits for the bar's fill time so the coins appear after the XP animation. A skip does
        // not zero this wait.
        yield return new WaitForSeconds(progressBarMastery.progressFillTime);

        ShowCoinsPerf(statistics.rewards.bonusCoinsPerformance);
        yield return new WaitForSeconds(timePerStat);
        ShowCoinsPlacement(statistics.rewards.bonusCoinsPlacement);
        yield return new WaitForSeconds(timePerStat);
        // The first-win and CPU rows appear only when above zero. The total below still sums all
        // four values, and a zero adds nothing.
        if (statistics.rewards.bonusCoins1stWin > 0)
        {
            ShowCoins1stWin(statistics.rewards.bonusCoins1stWin);
            yield return new WaitForSeconds(timePerStat);
        }
        if (statistics.rewards.bonusCoinsCPU > 0)
        {
            ShowCoinsCPU(statistics.rewards.bonusCoinsCPU);
            yield return new WaitForSeconds(timePerStat);
        }
        var totalCoins = statistics.rewards.bonusCoinsPerformance + statistics.rewards.bonusCoinsPlacement + statistics.rewards.bonusCoins1stWin + statistics.rewards.bonusCoinsCPU;
        labelCoinsTotal.text = "{C}" + totalCoins;
        labelCoinsTotal.transform.parent.gameObject.SetActive(true);
        
        // Reposition runs after rows are switched on, so the grid lays out only the rows that are
        // now visible.
        gridCoins.Reposition();
        animShowCoinsTotal.Play();

        // The floating coin text starts at the total label's world position, after the grid has
        // moved it.
        GameModeHandler.ActiveMenuController.uiFloatingTexts.ShowCoinsRelativeToUI(totalCoins, labelCoinsTotal.transform.position);
        FinishedAnimation = true;
    }

    private void ShowXPPerf(int count)
    {
        labelXPPerformance.text = count.ToString("N0");
        labelXPPerformance.transform.parent.gameObject.SetActive(true);
        progressBarMastery.SetTempProgress(startingCharacterXPPoints, count);
    }

    private void ShowXPPlacement(int countPlacement, int countPerformance)
    {
        labelXPPlacement.text = countPlacement.ToString("N0");
        labelXPPlacement.transform.parent.gameObject.SetActive(true);
        // The bar target is cumulative. With 50 performance and 30 placement, it goes from start +
        // 50 in the previous step to start + 80 here.
        progressBarMastery.SetTempProgress(startingCharacterXPPoints, countPerformance + countPlacement);
    }

    private void ShowXPTotal(int count)
    {
        groupTotalXP.SetActive(true);
        labelXPTotal.text = count.ToString("N0");

        // The level display gets the pre-battle XP and the combined bonus together with the
        // resolved character ID.
        progressBarMastery.UpdateUILevel(startingCharacterXPPoints, count, currentCharacterID);
    }

    private void ShowCoinsPerf(int count)
    {
        labelCoinsPerformance.text = "{C}" + count;
        labelCoinsPerformance.transform.parent.gameObject.SetActive(true);
    }

    private void ShowCoinsPlacement(int count)
    {
        labelCoinsPlacement.text = "{C}" + count;
        labelCoinsPlacement.transform.parent.gameObject.SetActive(true);
    }

    private void ShowCoins1stWin(int count)
    {
        labelCoins1stWin.text = "{C}" + count;
        labelCoins1stWin.transform.parent.gameObject.SetActive(true);
    }

    private void ShowCoinsCPU(int count)
    {
        labelCoinsCPUdifficulty.text = "{C}" + count;
        labelCoinsCPUdifficulty.transform.parent.gameObject.SetActive(true);
    }

    public void SkipToShowFinalStats()
    {
        progressBarMastery.SkipAnimation(); 
        // Zero delay makes each remaining wait in the coroutine pass almost at once.
        timePerStat = 0;
    }
}
