/*
 * Contract for a platform console layer: user sign-in and validation, save data, profiles,
 * achievements, stats, rich presence, DLC, privilege checks and leaderboards. Platform changes
 * such as login, logout, suspend and resume reach subscribers through the events, while many
 * operations deliver results through callbacks instead of return values. Local users are addressed
 * by int ids and controllers by ulong ids. PlayerSetup objects are passed in to load names and to
 * query talking or busy state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IConsoleInterface
{
    // Events que são disparados quando algo importante acontece
    event Action<int> OnUserLogin;
    event Action<string> OnAuthTicketCallback;
    event Action<int> OnUserLogout;
    event Action OnApplicationSuspend;
    event Action OnApplicationResume;
    event Action<int> OnUserDisplayInfoChanged;
    event Action<string> OnVirtualKeyboardInput;

    /// <summary>
    /// The result arrives as an int through OnUserValidationCompleted and failure through
    /// OnValidationFailed, so callers must handle both.
    /// </summary>
    void ValidateUser(int playerIndex, int pUserId, ulong pControllerId, Action<int> OnUserValidationCompleted, Action OnValidationFailed);

    void TryToReconnectJoystickToPlayer(int lPlatformUserId, ulong controllerId, Action<int> onControllerAssigned);

    void InitializeManagers();

    bool RequestAuthTicket();

    void Update();

    void OnGui();

    /// <summary>
    /// size is passed apart from saveData. LoadSaveData uses the same user id, file name and
    /// SaveType.
    /// </summary>
    void WriteSaveData(int pUserId, string fileName, byte[] saveData, int size, SaveType saveType);

    byte[] LoadSaveData(int pUserId, string fileName, SaveType saveType);

    string GetPlayerName(int pUserId);

    void LoadPlayerNameAndVerified(int localplayerId, PlayerSetup ps);

    void ShowPlayerSystemProfile(int requesterLocalId, string onlineId);

    string GetOnlineUId(int localUserId);

    /// <summary>
    /// With no argument, controllerId defaults to ulong.MaxValue.
    /// </summary>
    void SwitchUser(ulong controllerId = ulong.MaxValue);
    bool UserSignedIn(int localUserId);

    void ShowPickUserAccountSystemDialogue();

    Texture2D GetUserAvatar();

    void SetAchievementProgress(int localPlayerId, string achievementID, int progress);

    bool HasPlatformAchievement(string achievementID);

    void SetStatsValue(int pUserId, GameStatsType statType, long statValue, bool isIncrement);

    void SetUserRichPresence(int pUserId, InGameStatus presenceType);

    List<int> GetSignedInUserIds();

    void Reset();

    void CheckInstalledDLCs();

    void EnsureMainPlayerController();

    /// <summary>
    /// Tags come back as a dictionary through OnGameTagsLoaded; StopLoadingGamerTags is the
    /// matching stop call.
    /// </summary>
    void LoadGamerTagAsync(int requesterLocalId, string[] onlineId, Action<Dictionary<string, string>> OnGameTagsLoaded);

    void StopLoadingGamerTags();

    bool IsOnlinePlayer(int lUserId);

    bool HasDlcToShow();

    bool UserTalking(PlayerSetup ps);

    bool UserAccountBusy(PlayerSetup ps);

    List<int> GetDlcsToShow();

    /// <summary>
    /// Callback gets a nullable bool, so it can report null as well as true or false.
    /// </summary>
    void XboxCheckPriviledge(int userId, uint priviledgeID, bool attemptresolve, Action<bool?> Callback);

    void PS4CheckAvailability(int localUserId, Action<PS4AvailabilityCheckResponse> Callback);

    void PS4PlusCheck(int localUserId, Action<bool> Callback);

    void PS4DisplayJoinPlusDialog(int localUserId);

    void PS4NotifyPlusFeature(int localUserId);

    void PS4CheckParentalControlInfo(int localUserId, Action<PS4CheckUGCRestrictionsResponse> Callback);

    void PS4ShowUGCRestrictionSystemMessage(int localUserId);

    void ShowVirtualKeyboard(string keyboardTitle, string keyboardDescription, string defaultText);

    /// <summary>
    /// rangeStart and rangeEnd bound the entries requested, and the array comes back through
    /// onFinished.
    /// </summary>
    void GetLeaderBoardEntries(int mainUserId, string leaderboardName, LeaderboardRequestType requestType, int rangeStart, int rangeEnd, Action<LeaderboardEntry[]> onFinished);

    void SetLeaderboardScore(int mainUser, string mostUsedCharacter, int score);
}
