/*
 * Implements IConsoleInterface with fixed local answers. Names are "Guest-Editor" plus the id.
 * Sign-in, privilege, validation, PS4 availability and Plus checks report success at once through
 * their callbacks. Lists, ids and URIs come back empty or null, and the save calls only log
 * errors. Controller disconnects get real handling: InitializeManagers subscribes to Rewired's
 * pre-disconnect event, and the handler finds the active player that owns the joystick and asks
 * JoystickMapper to show a reconnect dialog for that slot.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;


public class XboxOneEditor : IConsoleInterface
{
    public event Action<int> OnUserLogin;
    public event Action<int> OnUserLogout;
    public event Action OnApplicationSuspend;
    public event Action OnApplicationResume;
    public event Action<string> OnAuthTicketCallback;
    public event Action<int> OnUserDisplayInfoChanged;
    public event Action<string> OnVirtualKeyboardInput;

    /// <summary>
    /// The id is appended to a fixed prefix, so id 2 gives "Guest-Editor2".
    /// </summary>
    public string GetPlayerName(int pUserId)
    {
        return "Guest-Editor" + pUserId;
    }

    /// <summary>
    /// Writes the same name pattern onto the given setup, which must not be null.
    /// </summary>
    public void LoadPlayerNameAndVerified(int localplayerId, PlayerSetup ps)
    {
        ps.PlayerName = "Guest-Editor" + localplayerId;
    }

    /// <summary>
    /// No avatar texture is ever returned; callers get null.
    /// </summary>
    public Texture2D GetUserAvatar()
    {
        return null;
    }

    /// <summary>
    /// The identification data is ignored, and the caller is always allowed to continue.
    /// </summary>
    public void HandleFirstUserInteraction(object identificationData, out bool canContinue)
    {
        canContinue = true;
    }

    public void ShowPlayerSystemProfile(int requesterID,string onlineID)
    {
        Debug.Log("ShowPlayerSystemProfile: " + onlineID + " requested by: " + requesterID);
    }

    public void StopLoadingGamerTags()
    {
    }

    /// <summary>
    /// Each call adds another handler, so calling this twice shows every reconnect dialog twice.
    /// </summary>
    public void InitializeManagers()
    {
        ReInput.ControllerPreDisconnectEvent += ControllerPreDisconnected;
    }

    /// <summary>
    /// Scans the 8 player slots, looking only at setups that are playing or loading data. The first
    /// whose joysticks include the disconnecting id gets a reconnect dialog for its slot index, and
    /// the scan stops. If no active setup other than the main one exists, the main setup's
    /// joysticks are checked too. For example, when the main setup is not yet playing and no one
    /// else is, its joystick still triggers the dialog at MainPlayerSetupIndex. When another player
    /// is active, the main setup is checked only inside the loop.
    /// </summary>
    void ControllerPreDisconnected(ControllerStatusChangedEventArgs ctrlStatusChange)
    {
        if (MenuSelections.Instance.MainPlayerSetup != null)
        {
            //we need to check if there is already a player with the controller assigned
            bool playerExists = false;
            List<Joystick> controllerList = null;
            // Assumes GetPlayerSetup returns a non-null setup for every index from 0 to 7.
            for (int i = 0; i < 8; i++)
            {
                PlayerSetup ps = MenuSelections.Instance.GetPlayerSetup(i);
                if (ps.IsPlaying || ps.IsLoadingData)
                {
                    controllerList = new List<Joystick>(ps.RewiredPlayer.controllers.Joysticks);
                    foreach (var joystick in controllerList)
                    {
                        if (joystick.id == ctrlStatusChange.controllerId)
                        {
                            Singleton<JoystickMapper>.Instance.ShowReconnectControllerDialog(i);
                            return;
                        }
                    }

                    if (ps != MenuSelections.Instance.MainPlayerSetup)
                    {
                        playerExists = true;
                    }
                }
            }


            //in some cases the user hasn't initalized, try to treat it even if its a main player setup
            if (!playerExists)
            {
                controllerList = new List<Joystick>(MenuSelections.Instance.MainPlayerSetup.RewiredPlayer.controllers.Joysticks);
                foreach (var joystick in controllerList)
                {
                    if (joystick.id == ctrlStatusChange.controllerId)
                    {
                        Singleton<JoystickMapper>.Instance.ShowReconnectControllerDialog(MenuSelections.Instance.MainPlayerSetupIndex);
                    }
                }
            }
        }
    }

    public void RequestSignIn()
    {
        //do nothing, not even on the editor
    }

    /// <summary>
    /// controllerId is ignored. This opens the splash page, resets input and disconnects from the
    /// server, in that order.
    /// </summary>
    public void SwitchUser(System.UInt64 controllerId)
    {
        BaseMenuController<MainMenuController>.Instance.OpenPage(BaseMenuController<MainMenuController>.Instance.xboxOneSplashScreen);
        Singleton<JoystickMapper>.Instance.ResetInput();
        Singleton<OnlineHelper>.Instance.DisconnectFromBrawloutServer();
    }

    /// <summary>
    /// Has no per-frame work, so ConsoleHelper's Update reaches nothing here.
    /// </summary>
    public void Update()
    {
    }

    /// <summary>
    /// Nothing is written; this only logs an error.
    /// </summary>
    public void WriteSaveData(int pUserId, string fileName, byte[] saveData, int size, SaveType saveType)
    {
        Debug.LogError("WriteSaveData should not be called on editor!");
    }

    /// <summary>
    /// Logs an error and returns null, which callers must treat as no data.
    /// </summary>
    public byte[] LoadSaveData(int pUserId, string fileName, SaveType saveType)
    {
        Debug.LogError("LoadSaveData should not be called on editor!");
        return null;
    }

    /// <summary>
    /// Calls the success callback at once with pUserId; the failure callback is never invoked.
    /// </summary>
    public void ValidateUser(int playerIndex, int pUserId, ulong pControllerId, Action<int> OnValidationComplete, Action OnvalidationFailed)
    {
        OnValidationComplete(pUserId);
    }

    /// <summary>
    /// Raises OnAuthTicketCallback synchronously with a fixed ticket string, so subscribers run
    /// before the caller sees true.
    /// </summary>
    public bool RequestAuthTicket()
    {
        OnAuthTicketCallback.InvokeSafe("AUTH_TICKET_PLACEHOLDER");
        return true;
    }

    /// <summary>
    /// This method and the stats, presence and leaderboard setters below discard their input.
    /// </summary>
    public void SetAchievementProgress(int localPlayerId, string achievementID, int progress)
    {
    }

    public void SetStatsValue(int pUserId, string stat, long statValue, bool isIncrement)
    {
    }

    public void SetStatsValue(int pUserId, GameStatsType statType, long statValue, bool isIncrement)
    {
    }

    public void SetUserRichPresence(int pUserId, InGameStatus presenceType)
    {
    }

    /// <summary>
    /// Returns a new empty list on each call, so no user counts as signed in through this list.
    /// </summary>
    public List<int> GetSignedInUserIds()
    {
        return new List<int>();
    }

    /// <summary>
    /// Every local user gets an empty online id.
    /// </summary>
    public string GetOnlineUId(int localUserId)
    {
        return string.Empty;
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Reports success at once with the same platform user id; controllerId is ignored.
    /// </summary>
    public void TryToReconnectJoystickToPlayer(int lPlatformUserId, ulong controllerId, Action<int> onControllerAssigned)
    {
        onControllerAssigned.InvokeSafe(lPlatformUserId);
    }

    public void EnsureMainPlayerController()
    {
    }

    /// <summary>
    /// The callback always gets an empty dictionary, so no gamer tags resolve.
    /// </summary>
    public void LoadGamerTagAsync(int requesterLocalId,string[] onlineId, Action<Dictionary<string,string>> OnGameTagsLoaded)
    {
        Debug.Log("LoadGamerTagAsync");
        OnGameTagsLoaded.InvokeSafe(new Dictionary<string, string>());
    }

    public void CheckInstalledDLCs()
    {
        Debug.Log("CheckInstalledDLCs");
    }

    /// <summary>
    /// Reports every local user id as signed in.
    /// </summary>
    public bool UserSignedIn(int localUserId)
    {
        return true;
    }

    public void ShowPickUserAccountSystemDialogue()
    {
        Debug.Log("Pick User Account - system popup");
    }

    /// <summary>
    /// Reports every user id as online.
    /// </summary>
    public bool IsOnlinePlayer(int lUserId)
    {
        return true;
    }

    public string GetActivationSessionUri()
    {
        return null;
    }

    public void ClearActivationSessionUri()
    {
    }

    public bool HasDlcToShow()
    {
        return false;
    }

    /// <summary>
    /// Returns null rather than an empty list, and HasDlcToShow is false, so callers that check it
    /// first skip this.
    /// </summary>
    public List<int> GetDlcsToShow()
    {
        return null;
    }

    public string GetActivationInvitedUserOnlineId()
    {
        return null;
    }

    /// <summary>
    /// The callback type allows null, but this always passes true synchronously.
    /// </summary>
    public void XboxCheckPriviledge(int userId, uint priviledgeID, bool attemptresolve, Action<bool?> Callback)
    {
        Debug.Log("checking account priviledge: " + priviledgeID);
        Callback(true);
    }

    /// <summary>
    /// Always reports AgeOk; note that ConsoleHelper's GetPs4AvailabilityLanguageKey maps AgeOk to
    /// its restrictions key.
    /// </summary>
    public void PS4CheckAvailability(int localUserId, Action<PS4AvailabilityCheckResponse> Callback)
    {
        Debug.Log("Check age restrictions");
        Callback(PS4AvailabilityCheckResponse.AgeOk);
    }

    public void PS4PlusCheck(int localUserId, Action<bool> Callback)
    {
        Debug.Log("Plus Check notify: " + localUserId);
        Callback(true);
    }

    /// <summary>
    /// Always reports UGCEnabled.
    /// </summary>
    public void PS4CheckParentalControlInfo(int localUserId, Action<PS4CheckUGCRestrictionsResponse> Callback)
    {
        Debug.Log("PS4CheckParentalControlInfo");
        Callback(PS4CheckUGCRestrictionsResponse.UGCEnabled);
    }

    public void PS4ShowUGCRestrictionSystemMessage(int localUserId)
    {
    }

    public void PS4DisplayJoinPlusDialog(int localUserId)
    {
        Debug.Log("Show Purchase Plus: " + localUserId);
    }

    public void PS4NotifyPlusFeature(int localUserId)
    {
        Debug.Log("Notify PS4 features");
    }
    /// <summary>
    /// Talking state comes only from the setup's debugSimulateTalking field.
    /// </summary>
    public bool UserTalking(PlayerSetup ps)
    {
        return ps.debugSimulateTalking;
    }

    public void ShowVirtualKeyboard(string keyboardTitle, string keyboardDescription, string defaultText)
    {
    }

    /// <summary>
    /// No account is ever reported busy.
    /// </summary>
    public bool UserAccountBusy(PlayerSetup ps)
    {
        return false;
    }

    public void OnGui()
    {
    }
    public bool HasPlatformAchievement(string achievementID)
    {
		return false;
	}

    /// <summary>
    /// The callback receives null, not an empty array, so handlers must null-check the entries.
    /// </summary>
    public void GetLeaderBoardEntries(int mainUserId, string leaderboardName, LeaderboardRequestType requestType, int rangeStart, int rangeEnd, Action<LeaderboardEntry[]> onFinished)
    {
        onFinished.InvokeSafe(null);
    }

	public void SetLeaderboardScore(int userId, string mostUsedCharacter, int score)
    {
    }
}
