/*
 * Rebuilds a grid of reward widgets from a reward list and lays the grid out again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIArcadeTowerRewards : MonoBehaviour
{
    public UIGrid gridRewards;
    public UIReward prefabReward;
    List<UIReward> allItems = new List<UIReward>();

    public void Refresh(List<RewardItem> rewards)
    {
        int rewardIndex = 0;
        // Existing items are cleared first so a refresh replaces the list rather than adding to
        // it.
        UIGridListsWithPrefabsHelper.ClearGridList(gridRewards, ref allItems);
        foreach (var reward in rewards)
        {
            UIReward objTier = UIGridListsWithPrefabsHelper.CreateListItem(gridRewards, prefabReward, ref allItems);

            objTier.Refresh(reward);
            rewardIndex++;
            // Logs an error from the third reward onward.
            if (rewardIndex > 2)
            {
                Debug.LogError("Too many rewards for this achievement");
            }
        }

        // The grid is flagged for repositioning now and repositioned again one frame later through
        // RepositionGrid, after the new items have existed for a frame.
        gridRewards.repositionNow = true;
        StartCoroutine(RepositionGrid());
    }

    protected IEnumerator RepositionGrid()
    {
        yield return null;
        gridRewards.Reposition();
    }
}
