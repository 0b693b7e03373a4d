using UnityEngine;
using System.Collections.Generic;

using Steamworks;

/// <summary>
/// One goal identified by ID; completion, progress and claim state live in PlatformPlayerData per
/// player, while the goal size lives in totalProgressCount.
/// </summary>
public class AchievementBase
{
    public string ID = null;                                                // Could be the name of the ach, that should be used in all platforms
    public string displayTitle = null;                                      // The name of the achievement displayed on the screen
    public string displayDescription = null;                                // The description displayed on the screen
    public List<RewardItem> rewards = null;                                 // Item that gets rewarded for this achievement
    public bool hidden = false;                                             // hides visual representation and notification in menus
    public string predecessorID = null;                                     // the achievement with this id has to be completed, in order to be displayed on menus
    protected int totalProgressCount = 0;
    
    #region Methods
    
    public virtual bool IsCompleted(PlatformPlayerData pData)
    {
        return pData.GetAchievementCompleted(ID);
    }

    public virtual bool ShouldBeDisplayedOnMenus(PlatformPlayerData pData)
    {
        bool display = true;
        // hidden achievements get a visual representation if they are completed/progressed to avoid visual jumping
        // and remove it as soon as the reward has been claimed
        if (hidden)
        {
            // Any progress above zero is enough to show a hidden goal, so it does not pop into the
            // list only at completion.
            if (IsCompleted(pData) || GetCurrentProgressCount(pData) > 0)
            {
                if (!GetClaimedRewards(pData))
                    display = true;
                else
                    display = false;
            }
            else
                display = false;
        }
        else
        {
            // if completed and claimed there is no reason to display it anymore
            if (IsCompleted(pData) && GetClaimedRewards(pData))
                display = false;
            // if predecessor is assigned, check if we have to display the achievement depending on its completion
            else if (predecessorID != null && AchievementsList.GetAchievement(predecessorID) != null && AchievementsList.GetAchievement(predecessorID).IsCompleted(pData) == false)
                display = false;
            else
                display = true;
        }
        return display;
    }

    public virtual bool ShouldBeDisplayedOnNotificationBubbles(PlatformPlayerData pData)
    {
        bool display = false;
        // if the achievement is completed and hasnt been claimed yet an user reminder should be notified so they can claim it
        if (IsCompleted(pData) && GetClaimedRewards(pData) == false)
            display = true;
        return display;
    }

    public bool Visualized
    {
        get { return ProgressionData.GetListItemVisualized(ID); }
        set
        {
            // Visualized only ever goes one way; assigning false still marks the item as
            // visualized after logging the error.
            if (value == false)
                Debug.LogError("Visualized = false: you can't set it to false");
            ProgressionData.SetListItemVisualized(ID);
        }
    }

    public int TotalProgressCount { get { return totalProgressCount; } set { totalProgressCount = value; } }

    /// <summary>
    /// Returns current count for all ach progress
    /// </summary>
    public virtual int GetCurrentProgressCount(PlatformPlayerData pData)
    {
        int progress = pData.GetAchievementProgress(ID);

        return progress;
    }

    /// <summary>
    /// Set the current count for all ach progress types
    /// </summary>
    public virtual void SetCurrentProgressCount(PlatformPlayerData pData, int progress, bool showNotification = true)
    {        
        // Progress only ever moves forward: lower values and zero or less are ignored, while an
        // equal value is re-sent and goes through the clamp again.
        if (pData.GetAchievementProgress(ID) <= progress && progress > 0)
        {
            // Values above the goal are capped, so with a goal of 10 a call with 15 completes just
            // like a call with 10.
            int currentProgressCount = Mathf.Clamp(progress, 0, totalProgressCount);

            if (currentProgressCount < totalProgressCount)
            {
                // Only update progress if it has changed, should be done for all platforms
                if (pData.SetAchievementProgress(ID, currentProgressCount))
                {
                    SetAchievementProgressByPlatform(pData.localPlatformUId, currentProgressCount);
                }
            }
            else
            {
                // Complete runs again each time the goal is reached, even if it is already done;
                // Steam is left untouched then because its check reads the achievement as already
                // set.
                Complete(pData, showNotification);
            }
        }
    }

    public virtual bool GetClaimedRewards(PlatformPlayerData pData)
    {
        return pData.GetAchievementClaimed(ID);
    }

    public virtual void Complete(PlatformPlayerData pData, bool showNotification)
    {
        // Stores the full goal as progress, so GetCurrentProgressCount afterwards equals
        // TotalProgressCount.
        pData.SetAchievementCompleted(ID, totalProgressCount);

        // The on-screen popup appears only for the main player unless several accounts are
        // supported, but the Steam report below always runs.
        if (Singleton<MenuSelections>.Instance.MultiAccountSupport || Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData == pData)
        {
            // Display achievement notification
            if (showNotification && GameModeHandler.ActiveMenuController)
                GameModeHandler.ActiveMenuController.ShowAchievementNotification(this);
        }

        // Set achievement completed in case it didnt fail before
        // -> Should be done for all platforms
        SetAchievementCompletedByPlatform(pData.localPlatformUId, showNotification);
    }

    public virtual string DisplayTitleName()
    {
        return Localization.Get(displayTitle, true);
    }

    public virtual string DisplayDescription()
    {
        return Localization.Get(displayDescription, true);
    }

    public virtual string DisplayUnlockPopupTitle()
    {
        return Localization.Get("ACHIEVEMENT_UNLOCKED", true);
    }

    public virtual string DisplayUnlockDescriptionTitle()
    {
        return DisplayTitleName ();
    }

    #endregion

    #region Platform Methods

    private void SetAchievementProgressByPlatform(int localPlatformUId, int progress)
    {
        STEAM_SetAchievementProgress(progress);
    }

    private void SetAchievementCompletedByPlatform(int localPlatformUId, bool showNotification)
    {
        STEAM_SetAchievementCompleted();        
    }
    
    void STEAM_SetAchievementProgress(int progress)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }
        
        bool b;
        // Goals of a single step have no progress bar, and goals already unlocked on Steam get no
        // further progress popups.
        if (totalProgressCount > 1 && Steamworks.SteamUserStats.GetAchievement(ID, out b) && b == false)
        {
            // only elaborate progress if we need to
            Steamworks.SteamUserStats.IndicateAchievementProgress(ID, (uint)progress, (uint)totalProgressCount);
        }
    }
    void STEAM_SetAchievementCompleted()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        bool b;        

        if (Steamworks.SteamUserStats.GetAchievement(ID, out b) && b == false)
        {
            if (totalProgressCount > 1)
            {
                // If we have progress as well as a condition => we need to indicate the previous progress manually, too
                Steamworks.SteamUserStats.IndicateAchievementProgress(ID, (uint)totalProgressCount, (uint)totalProgressCount);                
            }

            if (!Steamworks.SteamUserStats.SetAchievement(ID))
            {
                Debug.LogError("Failed to update achievement " + ID + " as completed on STEAM");
            }
        }
    }

    #endregion
}
