/*
 * Popup listing the daily login rewards. Show rebuilds the grid from the main player's current
 * login day: earlier days are marked collected, that day is ready to claim, and later days are not
 * yet collected. Confirm or Cancel claims the ready reward and leaves the page once the claim
 * calls back; when no day is ready, it leaves after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardsDialog : BaseMenuView
{
	List<UIDailyRewardItem> allItems = new List<UIDailyRewardItem>();

	public UIDailyRewardItem prefabDailyRewardsItem;
	public UILabel labelDayProgress;
	public UIGrid gridDailyRewards;
    public float hideMenuDelayTime = 1.5f;

    private UIDailyRewardItem currentDayReward;

    static System.Action ads;

    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        PopulateList(Singleton<MenuSelections>.Instance.MainPlayerProgress.Daily.loginDay);
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);
        base.gameObject.SetActive(false);
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Day numbers start at 1 in list order. With currentDay 3, days 1 and 2 show as collected, day
    /// 3 is ready and is kept in currentDayReward, and days 4 onward show as not yet collected.
    /// </summary>
    void PopulateList(int currentDay) {
        UIGridListsWithPrefabsHelper.ClearGridList(gridDailyRewards, ref allItems);

        int dayNumber = 0;

        foreach (RewardItem reward in DailyRewardsList.dailyRewards) {
            dayNumber++;
            UIDailyRewardItem itemTemp = UIGridListsWithPrefabsHelper.CreateListItem(gridDailyRewards, prefabDailyRewardsItem, ref allItems);

            if (itemTemp != null) {
                itemTemp.Refresh(reward, dayNumber);

                if (dayNumber < currentDay) {
                    //collected item
                    itemTemp.ShowCollected();
                } else if (dayNumber == currentDay) {
                    //Claim day
                    currentDayReward = itemTemp;
                    itemTemp.ShowReadyToCollect();
                } else {
                    //unclaimed.
                    itemTemp.ShowNotYetCollected();
                }
            }
        }

        labelDayProgress.text = string.Format(Localization.Get("DAILY_REWARDS_PROGRESS"), currentDay);

        // Waits one frame before repositioning, so the layout runs after the items created above.
        StartCoroutine(RepositionGrid());
    }


	public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
	{
		// The base handling runs first for every button, before the claim check below.
		base.HandleButtonPress(playerIndex, btn);


		if (btn == MenuInputButton.Confirm || btn == MenuInputButton.Cancel) {
            if (currentDayReward != null) {
                currentDayReward.Claim(() =>
                {
                    BaseMenuController<MainMenuController>.Instance.PreviousPage();
                });
            }
            else {
                StartCoroutine(HidePopupDelayedCR());
            }
		}
	}

    protected IEnumerator RepositionGrid() {
        yield return null;
        gridDailyRewards.Reposition();
    }

    protected IEnumerator HidePopupDelayedCR()
    {
        // WaitForSeconds uses scaled time, so this delay stretches or stalls with the time scale.
        yield return new WaitForSeconds(hideMenuDelayTime);

        BaseMenuController<MainMenuController>.Instance.PreviousPage();
    }
}
